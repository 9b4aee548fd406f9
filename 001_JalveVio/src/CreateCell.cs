using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A "create" cell of the create tab. Clicking it creates its item in place; dragging it out and
/// releasing creates the item where it was dropped.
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
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragging = false;
        DoCreate(true);
    }
}
