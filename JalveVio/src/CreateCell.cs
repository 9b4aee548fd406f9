using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A "create" cell of the create tab. Clicking it creates its item in place; dragging it out creates
/// the item as the drag begins, and the item follows the mouse until release.
/// </summary>
public abstract class CreateCell : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private bool dragging;

    public abstract void DoCreate(bool draggedOut);

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!dragging)
        {
            DoCreate(false);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragging = true;
        DoCreate(true);
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragging = false;
    }
}
