using System.Collections.Generic;

/// <summary>
/// One row of a TonicTreeView: its data, its view and its place in the tree.
/// </summary>
public class TonicTreeViewItem
{
    public ITreeViewItemData data;
    public TonicTreeViewItemView view;

    internal TonicTreeView tree;
    internal TonicTreeViewItem parent;
    internal List<TonicTreeViewItem> children = new List<TonicTreeViewItem>();
    internal bool expanded;

    /// <summary>
    /// True when every ancestor is expanded.
    /// </summary>
    internal bool AncestorsExpanded()
    {
        for (TonicTreeViewItem ancestor = parent; ancestor != null; ancestor = ancestor.parent)
        {
            if (!ancestor.expanded)
            {
                return false;
            }
        }
        return true;
    }
}
