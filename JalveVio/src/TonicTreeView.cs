using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tree of rows whose views come from an ITreeViewViewProvider. Rows can be selected, expanded,
/// reordered and reparented by dragging. The selection is mirrored both ways with a SelectionSet:
/// tree selections are written to it, and changes made to it elsewhere show in the tree without
/// raising onSelectionChanged.
/// </summary>
public class TonicTreeView : MonoBehaviour
{
    /// <summary>
    /// One row moved by a drag, or by ChangeItemIndex/ReparentItem with notify set. newIndex is the
    /// row's final index among its new siblings.
    /// </summary>
    public class TreeViewHierarchyChange
    {
        public TonicTreeViewItem item;
        public TonicTreeViewItem newParent;
        public int oldIndex;
        public int newIndex;
    }

    /// <summary>
    /// The parent of the row views; this transform when not set.
    /// </summary>
    [SerializeField]
    private RectTransform content;

    public Action<List<TonicTreeViewItem>, List<TonicTreeViewItem>> onSelectionChanged;
    public Action<List<TreeViewHierarchyChange>> onHierarchyChanged;
    public Action onInvalidDragStarted;

    /// <summary>
    /// The selected rows in tree order.
    /// </summary>
    public List<TonicTreeViewItem> selectedItems = new List<TonicTreeViewItem>();

    private ITreeViewViewProvider provider;
    private SelectionSet selectionSet;
    private List<TonicTreeViewItem> rootItems = new List<TonicTreeViewItem>();
    private bool canDrag = true;
    private bool writingSelection;
    private TonicTreeViewItem lastClickedItem;
    private List<TonicTreeViewItem> draggedItems;

    public void Configure(ITreeViewViewProvider provider, SelectionSet selectionSet)
    {
        this.provider = provider;
        this.selectionSet = selectionSet;
        selectionSet.onSelectionChanged += OnSelectionSetChanged;
    }

    private void OnDestroy()
    {
        if (selectionSet != null)
        {
            selectionSet.onSelectionChanged -= OnSelectionSetChanged;
        }
    }

    public void SetCanDrag(bool canDrag)
    {
        this.canDrag = canDrag;
    }

    #region Items
    /// <summary>
    /// Adds a row under the parent's row (top level when parent is null or not found), at index
    /// among its siblings, or last when index is -1 or past the end.
    /// </summary>
    public void AddItem(ITreeViewItemData data, ITreeViewItemData parent = null, int index = -1)
    {
        TonicTreeViewItem item = new TonicTreeViewItem();
        item.data = data;
        item.tree = this;
        item.parent = parent != null ? GetItem(parent) : null;
        List<TonicTreeViewItem> siblings = SiblingsOf(item.parent);
        siblings.Insert(index < 0 || index > siblings.Count ? siblings.Count : index, item);

        item.view = provider.CreateViewForItem(data);
        if (item.view != null)
        {
            item.view.transform.SetParent(content != null ? content : transform, false);
            item.view.Configure(item);
        }
        RefreshRows();
    }

    public TonicTreeViewItem GetItem(ITreeViewItemData data)
    {
        if (data == null)
        {
            return null;
        }
        foreach (TonicTreeViewItem item in GetAllItemsInOrderedList())
        {
            if (item.data.IsEquivilent(data))
            {
                return item;
            }
        }
        return null;
    }

    public TonicTreeViewItem GetItemParent(TonicTreeViewItem item)
    {
        return item != null ? item.parent : null;
    }

    public int GetItemSiblingIndex(TonicTreeViewItem item)
    {
        return SiblingsOf(item.parent).IndexOf(item);
    }

    /// <summary>
    /// Every row, depth first, in display order.
    /// </summary>
    public List<TonicTreeViewItem> GetAllItemsInOrderedList()
    {
        List<TonicTreeViewItem> ordered = new List<TonicTreeViewItem>();
        AddInOrder(rootItems, ordered);
        return ordered;
    }

    public void RemoveItems(List<ITreeViewItemData> datas)
    {
        List<TonicTreeViewItem> items = new List<TonicTreeViewItem>();
        foreach (ITreeViewItemData data in datas)
        {
            TonicTreeViewItem item = GetItem(data);
            if (item != null)
            {
                items.Add(item);
            }
        }
        RemoveItems(items);
    }

    /// <summary>
    /// Removes the rows and their descendants. Their selection is dropped without raising
    /// onSelectionChanged.
    /// </summary>
    public void RemoveItems(List<TonicTreeViewItem> items)
    {
        foreach (TonicTreeViewItem item in items)
        {
            if (item == null || !SiblingsOf(item.parent).Remove(item))
            {
                continue;
            }
            List<TonicTreeViewItem> removed = new List<TonicTreeViewItem> { item };
            AddInOrder(item.children, removed);
            foreach (TonicTreeViewItem removedItem in removed)
            {
                selectedItems.Remove(removedItem);
                if (lastClickedItem == removedItem)
                {
                    lastClickedItem = null;
                }
                if (removedItem.view != null)
                {
                    removedItem.view.HandleDestroy();
                    Destroy(removedItem.view.gameObject);
                }
            }
        }
        RefreshRows();
    }

    public void ClearAllItems()
    {
        RemoveItems(new List<TonicTreeViewItem>(rootItems));
    }

    /// <summary>
    /// Moves the row to index among its current siblings; notify raises onHierarchyChanged.
    /// </summary>
    public void ChangeItemIndex(TonicTreeViewItem item, int newIndex, bool notify)
    {
        MoveItem(item, item.parent, newIndex, notify);
    }

    /// <summary>
    /// Moves the row, last, under newParent (top level when null); notify raises
    /// onHierarchyChanged.
    /// </summary>
    public void ReparentItem(TonicTreeViewItem item, TonicTreeViewItem newParent, bool notify)
    {
        MoveItem(item, newParent, -1, notify);
    }

    /// <summary>
    /// Expands the rows and their ancestors, so the rows' children are visible.
    /// </summary>
    public void ExpandItems(List<TonicTreeViewItem> items)
    {
        foreach (TonicTreeViewItem item in items)
        {
            for (TonicTreeViewItem expand = item; expand != null; expand = expand.parent)
            {
                expand.expanded = true;
            }
        }
        RefreshRows();
    }

    internal void SetExpanded(TonicTreeViewItem item, bool expanded)
    {
        item.expanded = expanded;
        RefreshRows();
    }
    #endregion

    #region Selection
    public void SetSelection(List<TonicTreeViewItem> items)
    {
        List<TonicTreeViewItem> oldSelection = new List<TonicTreeViewItem>(selectedItems);
        ApplySelection(items);
        writingSelection = true;
        selectionSet.SetSelection(SelectablesOf(selectedItems));
        writingSelection = false;
        RaiseSelectionChanged(oldSelection);
    }

    public void AddSelection(List<TonicTreeViewItem> items)
    {
        List<TonicTreeViewItem> oldSelection = new List<TonicTreeViewItem>(selectedItems);
        List<TonicTreeViewItem> newSelection = new List<TonicTreeViewItem>(selectedItems);
        newSelection.AddRange(items);
        ApplySelection(newSelection);
        writingSelection = true;
        selectionSet.AddToSelection(SelectablesOf(items));
        writingSelection = false;
        RaiseSelectionChanged(oldSelection);
    }

    public void RemoveSelection(List<TonicTreeViewItem> items)
    {
        List<TonicTreeViewItem> oldSelection = new List<TonicTreeViewItem>(selectedItems);
        List<TonicTreeViewItem> newSelection = new List<TonicTreeViewItem>(selectedItems);
        newSelection.RemoveAll(item => items.Contains(item));
        ApplySelection(newSelection);
        writingSelection = true;
        selectionSet.RemoveFromSelection(SelectablesOf(items));
        writingSelection = false;
        RaiseSelectionChanged(oldSelection);
    }

    /// <summary>
    /// A plain click selects the row alone, Ctrl/Cmd toggles it, and Shift selects the rows
    /// between the last clicked row and this one.
    /// </summary>
    internal void HandleItemClicked(TonicTreeViewItem item)
    {
        bool toggle = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
        bool range = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        List<TonicTreeViewItem> items = new List<TonicTreeViewItem> { item };
        if (toggle)
        {
            if (selectedItems.Contains(item))
            {
                RemoveSelection(items);
            }
            else
            {
                AddSelection(items);
            }
        }
        else if (range && lastClickedItem != null)
        {
            List<TonicTreeViewItem> ordered = GetAllItemsInOrderedList();
            int from = ordered.IndexOf(lastClickedItem);
            int to = ordered.IndexOf(item);
            SetSelection(ordered.GetRange(Math.Min(from, to), Math.Abs(to - from) + 1));
            return;
        }
        else
        {
            SetSelection(items);
        }
        lastClickedItem = item;
    }

    /// <summary>
    /// Mirrors a change made to the selection set elsewhere, without raising onSelectionChanged.
    /// </summary>
    private void OnSelectionSetChanged(List<ISelectable> selected, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        if (writingSelection)
        {
            return;
        }
        List<TonicTreeViewItem> items = new List<TonicTreeViewItem>();
        foreach (TonicTreeViewItem item in GetAllItemsInOrderedList())
        {
            ISelectable selectable = item.data.GetSelectable();
            if (selectable != null && selectionSet.currentSelection.Contains(selectable))
            {
                items.Add(item);
            }
        }
        ApplySelection(items);
    }

    /// <summary>
    /// Makes selectedItems the given rows (nulls and removed rows left out) in tree order, and
    /// updates the row visuals.
    /// </summary>
    private void ApplySelection(List<TonicTreeViewItem> items)
    {
        foreach (TonicTreeViewItem item in selectedItems)
        {
            if (item.view != null)
            {
                item.view.SetSelectedVisual(false);
            }
        }
        selectedItems = GetAllItemsInOrderedList().FindAll(item => items.Contains(item));
        foreach (TonicTreeViewItem item in selectedItems)
        {
            if (item.view != null)
            {
                item.view.SetSelectedVisual(true);
            }
        }
    }

    private void RaiseSelectionChanged(List<TonicTreeViewItem> oldSelection)
    {
        if (onSelectionChanged != null)
        {
            onSelectionChanged(new List<TonicTreeViewItem>(selectedItems), oldSelection);
        }
    }

    private static List<ISelectable> SelectablesOf(List<TonicTreeViewItem> items)
    {
        List<ISelectable> selectables = new List<ISelectable>();
        foreach (TonicTreeViewItem item in items)
        {
            ISelectable selectable = item != null ? item.data.GetSelectable() : null;
            if (selectable != null)
            {
                selectables.Add(selectable);
            }
        }
        return selectables;
    }
    #endregion

    #region Dragging
    /// <summary>
    /// A drag moves the selection when the row is selected, or the row alone otherwise. A drag
    /// including a row that cannot be reordered raises onInvalidDragStarted instead.
    /// </summary>
    internal void HandleBeginDrag(TonicTreeViewItem item)
    {
        draggedItems = null;
        if (!canDrag)
        {
            return;
        }
        List<TonicTreeViewItem> items = selectedItems.Contains(item) ? new List<TonicTreeViewItem>(selectedItems) : new List<TonicTreeViewItem> { item };
        foreach (TonicTreeViewItem dragged in items)
        {
            if (!dragged.data.CanReorder())
            {
                if (onInvalidDragStarted != null)
                {
                    onInvalidDragStarted();
                }
                return;
            }
        }
        draggedItems = items;
    }

    /// <summary>
    /// Drops the dragged rows on the row under the pointer: into it when over its middle half
    /// and it can be a parent, otherwise before or after it. Rows whose ancestor is also dragged
    /// move with it. Raises one onHierarchyChanged for all moved rows.
    /// </summary>
    internal void HandleEndDrag(Vector2 pointer)
    {
        if (draggedItems == null)
        {
            return;
        }
        List<TonicTreeViewItem> items = draggedItems.FindAll(item => !HasAncestorIn(item, draggedItems));
        draggedItems = null;

        Vector3[] corners = new Vector3[4];
        foreach (TonicTreeViewItem target in GetAllItemsInOrderedList())
        {
            if (target.view == null || !target.view.gameObject.activeInHierarchy || items.Contains(target) || HasAncestorIn(target, items))
            {
                continue;
            }
            ((RectTransform)target.view.transform).GetWorldCorners(corners);
            if (pointer.x < corners[0].x || pointer.x > corners[2].x || pointer.y < corners[0].y || pointer.y > corners[2].y)
            {
                continue;
            }
            float height = corners[2].y - corners[0].y;
            float fromTop = corners[2].y - pointer.y;
            TonicTreeViewItem newParent;
            int index;
            if (target.data.CanBeParent() && fromTop > height * 0.25f && fromTop < height * 0.75f)
            {
                newParent = target;
                index = target.children.Count;
            }
            else
            {
                newParent = target.parent;
                index = SiblingsOf(newParent).IndexOf(target) + (fromTop >= height * 0.5f ? 1 : 0);
            }
            MoveItems(items, newParent, index);
            return;
        }
    }

    private void MoveItems(List<TonicTreeViewItem> items, TonicTreeViewItem newParent, int index)
    {
        List<TreeViewHierarchyChange> changes = new List<TreeViewHierarchyChange>();
        List<TonicTreeViewItem> siblings = SiblingsOf(newParent);
        TonicTreeViewItem before = null;
        for (int i = index; i < siblings.Count && before == null; i++)
        {
            before = items.Contains(siblings[i]) ? null : siblings[i];
        }
        foreach (TonicTreeViewItem item in items)
        {
            changes.Add(new TreeViewHierarchyChange { item = item, newParent = newParent, oldIndex = GetItemSiblingIndex(item) });
            SiblingsOf(item.parent).Remove(item);
        }
        int insertAt = before != null ? siblings.IndexOf(before) : siblings.Count;
        for (int i = 0; i < items.Count; i++)
        {
            items[i].parent = newParent;
            siblings.Insert(insertAt + i, items[i]);
        }
        foreach (TreeViewHierarchyChange change in changes)
        {
            change.newIndex = siblings.IndexOf(change.item);
        }
        if (newParent != null)
        {
            newParent.expanded = true;
        }
        RefreshRows();
        if (onHierarchyChanged != null)
        {
            onHierarchyChanged(changes);
        }
    }
    #endregion

    private void MoveItem(TonicTreeViewItem item, TonicTreeViewItem newParent, int newIndex, bool notify)
    {
        if (item == null)
        {
            return;
        }
        TreeViewHierarchyChange change = new TreeViewHierarchyChange { item = item, newParent = newParent, oldIndex = GetItemSiblingIndex(item) };
        SiblingsOf(item.parent).Remove(item);
        item.parent = newParent;
        List<TonicTreeViewItem> siblings = SiblingsOf(newParent);
        siblings.Insert(newIndex < 0 || newIndex > siblings.Count ? siblings.Count : newIndex, item);
        change.newIndex = siblings.IndexOf(item);
        RefreshRows();
        if (notify && onHierarchyChanged != null)
        {
            onHierarchyChanged(new List<TreeViewHierarchyChange> { change });
        }
    }

    private List<TonicTreeViewItem> SiblingsOf(TonicTreeViewItem parent)
    {
        return parent != null ? parent.children : rootItems;
    }

    private static bool HasAncestorIn(TonicTreeViewItem item, List<TonicTreeViewItem> items)
    {
        for (TonicTreeViewItem ancestor = item.parent; ancestor != null; ancestor = ancestor.parent)
        {
            if (items.Contains(ancestor))
            {
                return true;
            }
        }
        return false;
    }

    private static void AddInOrder(List<TonicTreeViewItem> items, List<TonicTreeViewItem> ordered)
    {
        foreach (TonicTreeViewItem item in items)
        {
            ordered.Add(item);
            AddInOrder(item.children, ordered);
        }
    }

    /// <summary>
    /// Puts the row views in display order and shows only rows whose ancestors are expanded.
    /// </summary>
    private void RefreshRows()
    {
        int siblingIndex = 0;
        foreach (TonicTreeViewItem item in GetAllItemsInOrderedList())
        {
            if (item.view == null)
            {
                continue;
            }
            item.view.transform.SetSiblingIndex(siblingIndex++);
            item.view.UpdateVisibility();
            if (item.view is TonicTreeViewExpandableItemView expandable)
            {
                expandable.UpdateExpandState(item.children.Count > 0, item.expanded);
            }
        }
    }
}
