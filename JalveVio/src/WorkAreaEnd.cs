using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Acts as a drag handle for one end of the animation player's work area. Each drag event maps the
/// pointer into the container's local space, converts the x position to a frame through the time
/// stamp view, and clamps the result so the start stays before the end. It then writes the start or
/// end and broadcasts that the play range changed.
/// </summary>
public class WorkAreaEnd : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerClickHandler
{
    /// <summary>
    /// Set true for the end handle and false for the start handle.
    /// </summary>
    [SerializeField] bool isMax;
    [SerializeField] TimeStampView timeStampView = null;
    [SerializeField] RectTransform container = null;

    public void OnBeginDrag(PointerEventData eventData)
    {

    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 localMousePosition = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, null, out localMousePosition);
        int frame = timeStampView.GetFrameFromRectTransformPosition(localMousePosition.x);
        if(isMax)
        {
            int newMax = frame;
            // Keeps the end at least one frame past the start; with the start at 100, dragging the
            // end to 80 sets it to 101.
            if(newMax <= AnimationManager.Instance.animationPlayer.workAreaStart)
            {
                newMax = AnimationManager.Instance.animationPlayer.workAreaStart + 1;
            }
            AnimationManager.Instance.animationPlayer.workAreaEnd = newMax;
        }
        else
        {
            int newMin = frame;
            // Keeps the start at least one frame before the end; with the end at 50, dragging the
            // start to 60 sets it to 49.
            if(newMin >= AnimationManager.Instance.animationPlayer.workAreaEnd)
            {
                newMin = AnimationManager.Instance.animationPlayer.workAreaEnd - 1;
            }
            AnimationManager.Instance.animationPlayer.workAreaStart = newMin;
        }
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_AnimtionViewPlayRangeChanged());
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }
}
