using UnityEngine;

/// <summary>
/// A tree row that can have children: it expands and collapses them and can be styled as not
/// selectable (for example while it is an invalid drop target).
/// </summary>
public class TonicTreeViewExpandableItemView : TonicTreeViewItemView
{
    /// <summary>
    /// The expand control; shown only while the row has children.
    /// </summary>
    [SerializeField]
    protected GameObject expandButton;

    /// <summary>
    /// Shown while the row is expanded.
    /// </summary>
    [SerializeField]
    protected GameObject expandedGraphic;

    /// <summary>
    /// Wired to the expand control.
    /// </summary>
    public void ToggleExpanded()
    {
        treeItem.tree.SetExpanded(treeItem, !treeItem.expanded);
    }

    internal void UpdateExpandState(bool hasChildren, bool expanded)
    {
        if (expandButton != null)
        {
            expandButton.SetActive(hasChildren);
        }
        if (expandedGraphic != null)
        {
            expandedGraphic.SetActive(expanded);
        }
    }

    protected virtual void UpdateViewSelectable(bool selectable)
    {
    }

    protected void SetSelectable(bool selectable)
    {
        UpdateViewSelectable(selectable);
    }
}
