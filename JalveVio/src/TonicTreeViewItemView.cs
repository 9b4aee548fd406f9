using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The view of one tree row. Clicks select through the tree, drags move the selected rows, and
/// Hide/Show take the row out of the list and back without removing its item.
/// </summary>
public class TonicTreeViewItemView : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Shown while the row is selected, when set.
    /// </summary>
    [SerializeField]
    protected GameObject selectedGraphic;

    protected TonicTreeViewItem treeItem;

    public bool IsHidden { get; private set; }

    public virtual void Configure(TonicTreeViewItem item)
    {
        treeItem = item;
        SetSelectedVisual(false);
    }

    public void Hide()
    {
        IsHidden = true;
        UpdateVisibility();
    }

    public void Show()
    {
        IsHidden = false;
        UpdateVisibility();
    }

    /// <summary>
    /// Called by the tree just before it destroys the row.
    /// </summary>
    public virtual void HandleDestroy()
    {
    }

    internal void UpdateVisibility()
    {
        gameObject.SetActive(!IsHidden && (treeItem == null || treeItem.AncestorsExpanded()));
    }

    internal void SetSelectedVisual(bool selected)
    {
        if (selectedGraphic != null)
        {
            selectedGraphic.SetActive(selected);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (treeItem != null)
        {
            treeItem.tree.HandleItemClicked(treeItem);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (treeItem != null)
        {
            treeItem.tree.HandleBeginDrag(treeItem);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (treeItem != null)
        {
            treeItem.tree.HandleEndDrag(eventData.position);
        }
    }
}
