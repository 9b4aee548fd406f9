/*
 * Resizes a panel by dragging a handle: each drag event turns the pointer's vertical screen
 * position into a height, clamps it and broadcasts it as a tab content size change event for other
 * code to apply. Pointer enter and exit swap in a custom cursor, and the dragBegun and inView
 * flags keep that cursor shown while a drag carries the pointer off the handle, resetting it only
 * once the drag has ended and the pointer is outside.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnimatePanelResizeDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler {

    UnityEngine.UI.CanvasScaler canvasScaler;
    [SerializeField] Vector2 hotSpot = Vector2.zero;
    [SerializeField] Texture2D cursor;
    [SerializeField] float minSize;
    [SerializeField] float minDistanceFromTop;

    private RectTransform rt;
    private RectTransform cvsRT;
    private bool dragBegun = false;
    private bool inView = false;

    private void Awake() {
        canvasScaler = GetComponentInParent<UnityEngine.UI.CanvasScaler>();
        rt = transform as RectTransform;
        cvsRT = canvasScaler.transform as RectTransform;
    }

    public void OnBeginDrag(PointerEventData eventData) {
        dragBegun = true;
    }

    public void OnDrag(PointerEventData eventData) {
        // Half the handle's height is taken off the pointer's screen y, then the result is divided
        // by the canvas scale factor; e.g. pointer y 500, handle height 20, scale 2 gives (500 -
        // 10) / 2 = 245.
        float newHeight = (eventData.position.y - rt.GetSize().y / 2f) / canvasScaler.scaleFactor;
        if(newHeight < minSize)
            newHeight = minSize;
        float maxHeight = cvsRT.GetSize().y;
        // This upper clamp runs after the minSize clamp, so on a canvas shorter than minSize plus
        // minDistanceFromTop the top limit wins.
        if(newHeight > maxHeight - minDistanceFromTop)
            newHeight = maxHeight - minDistanceFromTop;
        EventsManager.Instance.SendEvent(new UIEvent_TabContentSizeChange(newHeight));
    }

    public void OnEndDrag(PointerEventData eventData) {
        dragBegun = false;
        // Completes the cursor reset that OnPointerExit skipped because a drag was still running.
        if(!inView)
            UnityEngine.Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        UnityEngine.Cursor.SetCursor(cursor, hotSpot, CursorMode.Auto);
        inView = true;
    }

    public void OnPointerExit(PointerEventData eventData) {
        // During a drag the custom cursor is kept even after the pointer leaves; OnEndDrag resets
        // it later.
        if(!dragBegun)
            UnityEngine.Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        inView = false;
    }
}
