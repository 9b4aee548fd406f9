using UnityEngine;

/// <summary>
/// Turns its object every frame to face the same way as the target (the studio camera), so it
/// always shows its front to the viewer.
/// </summary>
public class StudioBillboard : MonoBehaviour
{
    public Transform target;

    private void LateUpdate()
    {
        if (target != null)
        {
            transform.rotation = target.rotation;
        }
    }
}
