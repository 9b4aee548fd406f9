/*
 * Turns the assigned orientation hint object on or off for the IK target model.
 */
using UnityEngine;

public class IKModelView : MonoBehaviour
{
    [SerializeField] 
    private GameObject orientationHint;

    public void SetShowOrientationHint(bool show)
    {
        orientationHint.SetActive(show);
    }
}
