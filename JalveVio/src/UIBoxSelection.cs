/*
 * Builds a screen-space rectangle from where a drag starts and ends. When the drag ends, it
 * gathers the selectables of every AnimationKeyframeView beneath this object, plus those of the
 * registered IBoxSelectables that overlap the rectangle, and hands them to the SelectionSet in one
 * call. Configure must run first: until it supplies a SelectionSet, a finished drag only hides the
 * band. Registered selectables are also told whether they fell inside the band.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Rubber-band selection over an area: dragging over the empty area selects every keyframe view
/// under it and every registered IBoxSelectable whose rect overlaps the band, replacing the
/// selection (or adding to it while Shift or Ctrl is held).
/// </summary>
public class UIBoxSelection : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private SelectionSet selectionSet;
    /// <summary>
    /// Shown over the band while dragging, when set.
    /// </summary>
    private RectTransform bandGraphic;
    /// <summary>
    /// Registration ignores duplicates, so each box selectable is tested once per drag and its
    /// selectables are added at most once.
    /// </summary>
    private List<IBoxSelectable> additionalSelectables = new List<IBoxSelectable>();
    private Vector2 dragStart;
    private Action onBoxSelectionEnded;

    public void Configure(SelectionSet selectionSet, RectTransform bandGraphic, Action onBoxSelectionEnded)
    {
        this.selectionSet = selectionSet;
        this.bandGraphic = bandGraphic;
        this.onBoxSelectionEnded = onBoxSelectionEnded;
    }

    public void RegisterAdditionalBoxSelectable(IBoxSelectable boxSelectable)
    {
        if (!additionalSelectables.Contains(boxSelectable))
        {
            additionalSelectables.Add(boxSelectable);
        }
    }

    public void DeregestierAdditionalBoxSelectable(IBoxSelectable boxSelectable)
    {
        additionalSelectables.Remove(boxSelectable);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Only the start point is kept here; the band itself is built from it and the end position
        // in OnEndDrag.
        dragStart = eventData.position;
        if (bandGraphic != null)
        {
            bandGraphic.gameObject.SetActive(true);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (bandGraphic != null)
        {
            bandGraphic.gameObject.SetActive(false);
        }
        if (selectionSet == null)
        {
            return;
        }
        // Min and Abs normalise the corners so a drag in any direction gives a positive size:
        // start (50, 80) and end (10, 20) give a rect at (10, 20) that is 40 wide and 60 high.
        Rect band = new Rect(Mathf.Min(dragStart.x, eventData.position.x), Mathf.Min(dragStart.y, eventData.position.y),
            Mathf.Abs(dragStart.x - eventData.position.x), Mathf.Abs(dragStart.y - eventData.position.y));

        List<ISelectable> selected = new List<ISelectable>();
        foreach (AnimationKeyframeView keyframeView in GetComponentsInChildren<AnimationKeyframeView>())
        {
            if (Overlaps(band, (RectTransform)keyframeView.transform))
            {
                selected.Add(keyframeView.GetSelectable());
            }
        }
        foreach (IBoxSelectable boxSelectable in additionalSelectables)
        {
            bool inBand = Overlaps(band, boxSelectable.GetRectTransform());
            // Every registered selectable gets its state, so those outside the band are set
            // unselected even when the result is added to the selection.
            boxSelectable.SetSelected(inBand);
            if (inBand)
            {
                selected.AddRange(boxSelectable.GetSelectables());
            }
        }

        bool add = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        if (add)
        {
            selectionSet.AddToSelection(selected);
        }
        else
        {
            selectionSet.SetSelection(selected);
        }
        // The callback runs after the selection changes, including when nothing was in the band
        // and an empty list was set.
        if (onBoxSelectionEnded != null)
        {
            onBoxSelectionEnded();
        }
    }

    private static bool Overlaps(Rect band, RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        // Corner 0 is the bottom-left and corner 2 the top-right; the comparisons include
        // equality, so a rect whose left edge lies exactly on the band's right edge still counts
        // as overlapping.
        return corners[0].x <= band.xMax && corners[2].x >= band.xMin && corners[0].y <= band.yMax && corners[2].y >= band.yMin;
    }
}
