using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A draggable tangent handle. Drag positions are converted into the container's local space and
/// forwarded to the graph view, which does the actual editing.
/// </summary>
public class KeyframeHandle : MonoBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler
{
    public BotKeyframe keyframe;
    public bool inTangent;

    [SerializeField] private RectTransform container;
    [SerializeField] private AnimationKeyframesView_Graph graphView;

    /// <summary>
    /// Tells the view that this handle has begun a drag event
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        Vector2 localMousePosition = Vector2.zero;
        // A null camera is passed, which assumes a screen space overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            container,
            eventData.position,
            null,
            out localMousePosition);

        graphView.HandleHandleDragBegun(keyframe, inTangent, localMousePosition);
    }

    /// <summary>
    /// Tells the view that a movement offset has occured
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        Vector2 localMousePosition = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            container,
            eventData.position,
            null,
            out localMousePosition);

        graphView.HandleHandleDragged(localMousePosition);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        graphView.HandleHandleDragEnded();
    }


    //for some reason we need these, else drag doesn't work
    #region stupid code we need, I dunno

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
    }

    /// <summary>
    /// This handler and OnInitializePotentialDrag are left empty on purpose. The drag is reported
    /// not to work without them.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
    }

    #endregion
}
