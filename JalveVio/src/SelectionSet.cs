using System;
using System.Collections.Generic;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

/// <summary>
/// One multi-selection (parts, keyframes, tracks, ...). Registered views are told when their
/// selectable becomes selected or unselected. An indication is a pick among candidate items: while
/// it runs, SetSelection and AddToSelection pick a candidate instead of selecting.
/// </summary>
public class SelectionSet
{
    /// <summary>
    /// Replaced by a new list on every change, so a caller may loop over it while changing the
    /// selection.
    /// </summary>
    public List<ISelectable> currentSelection = new List<ISelectable>();

    /// <summary>
    /// Called after a change with (whole selection now, newly selected, unselected).
    /// </summary>
    public Action<List<ISelectable>, List<ISelectable>, List<ISelectable>> onSelectionChanged;

    /// <summary>
    /// Called with GetSingleSelectedItemIfOnlySelected() whenever that value changes.
    /// </summary>
    public Action<ISelectable> onSingleItemSelectionChanged;

    private Dictionary<ISelectable, List<ISelectableView>> views = new Dictionary<ISelectable, List<ISelectableView>>();

    private List<ISelectable> indicationCandidates;
    private Action<ISelectable> onIndicated;
    private bool selectIndicated;

    #region Selection

    public void SetSelection(ISelectable selectable)
    {
        SetSelection(new List<ISelectable> { selectable });
    }

    public void SetSelection(List<ISelectable> selectables)
    {
        if (PickIfIndicating(selectables))
        {
            return;
        }
        ApplySelection(AddDistinct(new List<ISelectable>(), selectables), false);
    }

    public void AddToSelection(ISelectable selectable)
    {
        AddToSelection(new List<ISelectable> { selectable });
    }

    public void AddToSelection(List<ISelectable> selectables)
    {
        if (PickIfIndicating(selectables))
        {
            return;
        }
        ApplySelection(AddDistinct(new List<ISelectable>(currentSelection), selectables), false);
    }

    public void RemoveFromSelection(ISelectable selectable)
    {
        RemoveFromSelection(new List<ISelectable> { selectable });
    }

    public void RemoveFromSelection(List<ISelectable> selectables)
    {
        ApplySelection(currentSelection.FindAll(s => !selectables.Contains(s)), false);
    }

    public void ClearSelection()
    {
        ApplySelection(new List<ISelectable>(), false);
    }

    public bool itemIsSelected(ISelectable selectable)
    {
        return currentSelection.Contains(selectable);
    }

    public bool ContainsSelectable(ISelectable selectable)
    {
        return currentSelection.Contains(selectable);
    }

    /// <returns>The selected item when exactly one is selected, otherwise null.</returns>
    public ISelectable GetSingleSelectedItemIfOnlySelected()
    {
        return currentSelection.Count == 1 ? currentSelection[0] : null;
    }

    /// <returns>The selectables with a registered view that are not selected.</returns>
    public List<ISelectable> GetUnselectedSelectables()
    {
        List<ISelectable> unselected = new List<ISelectable>();
        foreach (ISelectable selectable in views.Keys)
        {
            if (!currentSelection.Contains(selectable))
            {
                unselected.Add(selectable);
            }
        }
        return unselected;
    }

    private static List<ISelectable> AddDistinct(List<ISelectable> list, List<ISelectable> toAdd)
    {
        foreach (ISelectable selectable in toAdd)
        {
            if (selectable != null && !list.Contains(selectable))
            {
                list.Add(selectable);
            }
        }
        return list;
    }

    /// <summary>
    /// Makes newSelection current, updates the views and calls the change callbacks. Without
    /// alwaysNotify nothing is called when the selection did not change.
    /// </summary>
    private void ApplySelection(List<ISelectable> newSelection, bool alwaysNotify)
    {
        List<ISelectable> newlySelected = newSelection.FindAll(s => !currentSelection.Contains(s));
        List<ISelectable> unselected = currentSelection.FindAll(s => !newSelection.Contains(s));
        ISelectable previousSingle = GetSingleSelectedItemIfOnlySelected();

        currentSelection = newSelection;
        if (newlySelected.Count == 0 && unselected.Count == 0 && !alwaysNotify)
        {
            return;
        }

        foreach (ISelectable selectable in unselected)
        {
            foreach (ISelectableView view in GetViews(selectable))
            {
                view.SetViewUnselected();
            }
        }
        foreach (ISelectable selectable in newlySelected)
        {
            foreach (ISelectableView view in GetViews(selectable))
            {
                view.SetViewSelected();
            }
        }

        onSelectionChanged?.Invoke(new List<ISelectable>(currentSelection), newlySelected, unselected);

        ISelectable single = GetSingleSelectedItemIfOnlySelected();
        if (single != previousSingle)
        {
            onSingleItemSelectionChanged?.Invoke(single);
        }
    }

    #endregion

    #region Views

    /// <summary>
    /// A view belongs to one selectable at a time; registering it again moves it. A view of a
    /// selected item is set selected at once.
    /// </summary>
    public void RegisterSelectableView(ISelectable selectable, ISelectableView view)
    {
        DeregisterSelectableView(view);
        if (!views.TryGetValue(selectable, out List<ISelectableView> list))
        {
            list = new List<ISelectableView>();
            views.Add(selectable, list);
        }
        list.Add(view);

        if (currentSelection.Contains(selectable))
        {
            view.SetViewSelected();
        }
        if (indicationCandidates != null && view is IIndicatableView indicatable)
        {
            SetIndicatable(indicatable, selectable);
        }
    }

    public void DeregisterSelectableView(ISelectableView view)
    {
        foreach (ISelectable selectable in new List<ISelectable>(views.Keys))
        {
            List<ISelectableView> list = views[selectable];
            if (list.Remove(view) && list.Count == 0)
            {
                views.Remove(selectable);
            }
        }
    }

    /// <summary>
    /// For selectables that are going away: drops their views without telling them, takes them out
    /// of the selection, and always calls onSelectionChanged.
    /// </summary>
    public void DeregisterSelectables(List<ISelectable> selectables)
    {
        foreach (ISelectable selectable in selectables)
        {
            views.Remove(selectable);
        }
        ApplySelection(currentSelection.FindAll(s => !selectables.Contains(s)), true);
    }

    private List<ISelectableView> GetViews(ISelectable selectable)
    {
        if (views.TryGetValue(selectable, out List<ISelectableView> list))
        {
            return new List<ISelectableView>(list);
        }
        return new List<ISelectableView>();
    }

    #endregion

    #region Indication

    /// <summary>
    /// Starts a pick among candidates, ending any pick already running. Candidate views show as
    /// valid and other views as invalid. The pick ends with EndIndication: a SetSelection or
    /// AddToSelection naming a candidate, or CancelIndication (which picks null).
    /// </summary>
    /// <param name="onIndicated">Called with the picked item, or null when cancelled.</param>
    /// <param name="selectIndicated">Whether the picked item becomes the selection after onIndicated.</param>
    public void BeginIndication(List<ISelectable> candidates, Action<ISelectable> onIndicated, bool selectIndicated = false)
    {
        CancelIndication();

        indicationCandidates = new List<ISelectable>(candidates);
        this.onIndicated = onIndicated;
        this.selectIndicated = selectIndicated;

        foreach (KeyValuePair<ISelectable, List<ISelectableView>> pair in new List<KeyValuePair<ISelectable, List<ISelectableView>>>(views))
        {
            foreach (ISelectableView view in new List<ISelectableView>(pair.Value))
            {
                if (view is IIndicatableView indicatable)
                {
                    SetIndicatable(indicatable, pair.Key);
                }
            }
        }

        EventsManager.Instance.SendEvent(new UIEvent_BeginIndication());
    }

    public void CancelIndication()
    {
        if (indicationCandidates != null)
        {
            EndIndication(null);
        }
    }

    /// <summary>
    /// Ends the running pick with indicated (null for none): clears the views, sends
    /// UIEvent_EndIndication, calls the pick callback, then selects the item if asked to.
    /// </summary>
    private void EndIndication(ISelectable indicated)
    {
        Action<ISelectable> callback = onIndicated;
        bool select = selectIndicated;
        indicationCandidates = null;
        onIndicated = null;

        foreach (KeyValuePair<ISelectable, List<ISelectableView>> pair in new List<KeyValuePair<ISelectable, List<ISelectableView>>>(views))
        {
            foreach (ISelectableView view in new List<ISelectableView>(pair.Value))
            {
                if (view is IIndicatableView indicatable)
                {
                    indicatable.ClearIndicatable(indicated != null && pair.Key == indicated);
                }
            }
        }

        EventsManager.Instance.SendEvent(new UIEvent_EndIndication());
        callback?.Invoke(indicated);

        if (select && indicated != null)
        {
            SetSelection(indicated);
        }
    }

    /// <summary>
    /// While indicating, ends the pick with the first candidate in selectables (or does nothing if
    /// there is none) and returns true, so the selection is left alone.
    /// </summary>
    private bool PickIfIndicating(List<ISelectable> selectables)
    {
        if (indicationCandidates == null)
        {
            return false;
        }
        ISelectable picked = selectables.Find(s => s != null && indicationCandidates.Contains(s));
        if (picked != null)
        {
            EndIndication(picked);
        }
        return true;
    }

    private void SetIndicatable(IIndicatableView indicatable, ISelectable selectable)
    {
        if (indicationCandidates.Contains(selectable))
        {
            indicatable.SetValidIndicatable();
        }
        else
        {
            indicatable.SetInvalidIndicatable();
        }
    }

    #endregion
}
