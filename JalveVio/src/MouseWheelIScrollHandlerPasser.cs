using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Passes scroll-wheel events it receives to the ScrollRect on a target object.
/// </summary>
public class MouseWheelIScrollHandlerPasser : MonoBehaviour, IScrollHandler
{
    private ScrollRect target;

    public void SetTarget(GameObject target)
    {
        this.target = target.GetComponent<ScrollRect>();
    }

    public void OnScroll(PointerEventData eventData)
    {
        if (target != null)
        {
            target.OnScroll(eventData);
        }
    }
}
