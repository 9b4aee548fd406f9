/*
 * Resizes a RectTransform along one axis while the user drags this element and keeps the size
 * between minSize and maxSize. It also swaps the mouse cursor while the pointer hovers or drags.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// UI component class that resizes a panel by dragging.
/// </summary>
public class UIPanelResizer : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private Texture2D cursor;
    [SerializeField]
    private Vector2 hotSpot = Vector2.zero;
    [SerializeField]
    private bool vertical = true;
    [SerializeField]
    public float minSize;
    [SerializeField]
    public float maxSize;

    [SerializeField]
    private RectTransform rt;
    private CanvasScaler canvasScaler;

    private bool dragBegun;
    private bool inView = false;
    private float startingPosition;
    private float startingSize;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if(canvasScaler == null)
        {
            canvasScaler = GetComponentInParent<CanvasScaler>();
        }

        dragBegun = true;
        // Pointer positions are divided by the canvas scale factor so they match the rect's units;
        // OnDrag relies on this method having set canvasScaler.
        startingPosition = (vertical ? eventData.position.y : eventData.position.x) / canvasScaler.scaleFactor;
        startingSize = vertical ? rt.GetSize().y : rt.GetSize().x;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // For example, with scale factor 2 a drag that starts at y 400 (200) and reaches 500 (250)
        // turns a 300 starting size into 350. Moving up or right grows the panel.
        float changeAmount = (vertical ? eventData.position.y : eventData.position.x) / canvasScaler.scaleFactor - startingPosition;
        float newSize = startingSize + changeAmount;

        if(newSize < minSize)
        {
            newSize = minSize;
        }
        // Max is checked last, so if minSize exceeds maxSize the size ends at maxSize.
        if(newSize > maxSize)
        {
            newSize = maxSize;
        }

        Vector2 newSize2 = rt.GetSize();
        if (vertical)
        {
            newSize2.y = newSize;
        }
        else
        {
            newSize2.x = newSize;
        }
        rt.SetSize(newSize2);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragBegun = false;
        if(!inView)
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Cursor.SetCursor(cursor, hotSpot, CursorMode.Auto);
        inView = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // During a drag the custom cursor stays, and OnEndDrag resets it if the pointer has left.
        if (!dragBegun)
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        inView = false;
    }
}
