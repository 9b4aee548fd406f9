/*
 * Each frame, copies the target Image's color onto this Image whenever the two differ, so it
 * follows every color change.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIColorMatcher : MonoBehaviour
{
    [SerializeField] private Image thisImage;
    [SerializeField] private Image targetImage;

    private void Update()
    {
        if(thisImage.color != targetImage.color)
        {
            thisImage.color = targetImage.color;
        }
    }
}
