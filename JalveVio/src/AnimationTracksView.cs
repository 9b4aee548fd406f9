/*
 * Shows the selected animation clip's tracks as rows in a tree view and keeps those rows in step
 * with the clip. Each row's cell is cloned from one of several hidden templates, picked by the
 * kind of object the track animates. Configure must run first: it hides the templates, makes this
 * object the tree view's view provider over the shared track selection set, and subscribes to
 * reorder and selection callbacks. Reorders reported by the tree view are written back to the
 * clip, broadcast and recorded for undo, and undo events later replay the stored indexes onto the
 * rows. Track creation, removal and row expansion cache the active scroll position, which is
 * restored once the scroll matchers report completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Ixdevia.UI;
using UnityEngine;
using UnityEngine.UI;

public class AnimationTracksView : MonoBehaviour, ITreeViewViewProvider, IEventResponder
{
    /// <summary>
    /// Its InDope/InGraph state decides which scroll rect is cached or restored and where wheel
    /// input goes, and it is told about added, removed and reordered tracks.
    /// </summary>
    public AnimationPanel animationPanel;

    /// <summary>
    /// One template per kind of animatable, plus one for tracks with none; CreateViewForItem clones
    /// them, and they stay inactive so the templates themselves never show.
    /// </summary>
    [SerializeField] private TonicTreeViewItemView trackTemplateJoint;
    [SerializeField] private TonicTreeViewItemView trackTemplateCurvedEvent;
    [SerializeField] private TonicTreeViewItemView trackTemplateOnOffEvent;
    [SerializeField] private TonicTreeViewItemView trackTemplateTriggerEvent;
    [SerializeField] private TonicTreeViewItemView trackTemplateAudio;
    [SerializeField] private TonicTreeViewItemView trackTemplateMotor;
    [SerializeField] private TonicTreeViewItemView trackTemplatePoseBlend;
    [SerializeField] private TonicTreeViewItemView trackTemplateEmpty;


    [SerializeField] private TonicTreeView treeView;

    /// <summary>
    /// Its layout is rebuilt immediately after every structural change, so row positions are
    /// current within the same frame, before the panel is notified.
    /// </summary>
    [SerializeField] private RectTransform transformToRebuild;

    [SerializeField] private MouseWheelIScrollHandlerPasser viewportPasser;

    /// <summary>
    /// Graph mode uses thisScrollRect; every other mode uses the dope scroll view.
    /// </summary>
    [SerializeField] private ScrollRect dopeScrollView;
    [SerializeField] private ScrollRect thisScrollRect;

    [SerializeField] private GameObject noTracksWarning;

    /// <summary>
    /// Null means there is nothing to restore; OnScrollMatchersComplete applies the value once and
    /// then clears it.
    /// </summary>
    private Vector2? cachedScrollNormalizedPos;


    /// <summary>
    /// Must run before any tracks are drawn, because the tree view calls back into
    /// CreateViewForItem for each row it adds.
    /// </summary>
    public void Configure()
    {
        trackTemplateAudio.gameObject.SetActive(false);
        trackTemplateJoint.gameObject.SetActive(false);
        trackTemplateCurvedEvent.gameObject.SetActive(false);
        trackTemplateOnOffEvent.gameObject.SetActive(false);
        trackTemplateTriggerEvent.gameObject.SetActive(false);
        trackTemplateMotor.gameObject.SetActive(false);
        trackTemplatePoseBlend.gameObject.SetActive(false);
        trackTemplateEmpty.gameObject.SetActive(false);

        treeView.Configure(this, StudioSelectionManager.Instance.AnimationTrackSelectionSet);
        treeView.onHierarchyChanged += handleTreeViewHierarchyChanged;
        treeView.onSelectionChanged += handleTreeViewSelectionChanged;

        // This picks only the initial wheel target; EnterDope, EnterGraph and EnterSimulate switch
        // it later.
        if (animationPanel.InDope)
        {
            viewportPasser.SetTarget(dopeScrollView.gameObject);
        }
        else
        {
            viewportPasser.SetTarget(gameObject);
        }
    }

    private void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this);

        //we may or may not be animating a scroll rect, make sure to handle that
        ScrollListMatcherOrchestrator.OnAllMatchersComplete += OnScrollMatchersComplete;
    }

    private void OnDisable()
    {
        // The manager instance is checked because it may already be gone when this object is
        // disabled; the static scroll event is unsubscribed either way.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }

        ScrollListMatcherOrchestrator.OnAllMatchersComplete -= OnScrollMatchersComplete;
    }

    /// <summary>
    /// Builds two maps from track to index out of the reported changes; for example, a change
    /// moving track A from 0 to 2 gives newIndexes {A:2} and oldIndexes {A:0}. The clip is updated
    /// first, then layout, panel, row colours and listeners, and finally an undo state holding both
    /// maps so Apply and Revert can replay either side. A track that appears twice in one change
    /// list makes Dictionary.Add throw.
    /// </summary>
    void handleTreeViewHierarchyChanged(List<TonicTreeView.TreeViewHierarchyChange> changes)
    {
        Dictionary<BotAnimationTrack, int> newIndexes = new Dictionary<BotAnimationTrack, int>();
        Dictionary<BotAnimationTrack, int> oldIndexes = new Dictionary<BotAnimationTrack, int>();

        foreach (TonicTreeView.TreeViewHierarchyChange hierarchyChange in changes)
        {
            // Every row is expected to hold AnimationTrackCellTreeViewItemData; any other data
            // type gives null here and the access throws.
            oldIndexes.Add((hierarchyChange.item.data as AnimationTrackCellTreeViewItemData).track, hierarchyChange.oldIndex);
            newIndexes.Add((hierarchyChange.item.data as AnimationTrackCellTreeViewItemData).track, hierarchyChange.newIndex);
        }

        AnimationManager.Instance.selectedAnimationClip.ChangeTrackIndexes(newIndexes);

        LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);

        //so that joints know which joints are next and previous, so they can calc correctly (nicely)
        animationPanel.HandleTrackIndexChanged();

        foreach (TonicTreeViewItem item in treeView.GetAllItemsInOrderedList())
        {
            (item.view as AnimationTrackCell).UpdateColors();
        }

        EventsManager.Instance.SendEvent(new UIEvent_AnimationTracksIndexesChanged());

        // Registered only after the change is already applied, so the undo state describes a move
        // that has happened.
        StudioUndo.Instance.RegisterCommandState(new AnimationTracksIndexesChangedCommandState(newIndexes, oldIndexes));
    }

    public void ClearAllItems()
    {
        treeView.ClearAllItems();
        // The warning follows the clip's track count, not the row count, so clearing the view for
        // a clip that has tracks keeps the warning hidden.
        noTracksWarning.SetActive(AnimationManager.Instance.selectedAnimationClip.animationTracks.Count == 0);
    }

    /// <summary>
    /// Adds one row per track in clip order, then rebuilds the tree view's selection from the
    /// shared track selection set.
    /// </summary>
    public void DrawAllTracks()
    {
        foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.animationTracks)
        {
            treeView.AddItem(new AnimationTrackCellTreeViewItemData(track));
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);
        noTracksWarning.SetActive(AnimationManager.Instance.selectedAnimationClip.animationTracks.Count == 0);

        List<TonicTreeViewItem> newSelection = new List<TonicTreeViewItem>();
        foreach (ISelectable selected in StudioSelectionManager.Instance.AnimationTrackSelectionSet.currentSelection)
        {
            // The fresh data object is only a search key for the existing row that holds this
            // track; the same pattern is used throughout this class.
            newSelection.Add(treeView.GetItem(new AnimationTrackCellTreeViewItemData(selected as BotAnimationTrack)));
        }

        treeView.SetSelection(newSelection);
    }

    public void CreateNewTrackClicked()
    {
        // Only announces the request; the row is added later, when UIEvent_AnimationTrackCreated
        // arrives in HandleEvent.
        EventsManager.Instance.SendEvent(new UIEvent_CreateAnimationTrackClicked());
    }

    /// <summary>
    /// Dispatches on the event's runtime type. Creation and removal update the rows, the warning,
    /// the layout and the panel, cache the scroll position, and in graph mode fix which rows are
    /// visible.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AnimationTrackCreated)
        {
            UIEvent_AnimationTrackCreated newTrackEvent = baseEvent as UIEvent_AnimationTrackCreated;
            treeView.AddItem(new AnimationTrackCellTreeViewItemData(newTrackEvent.animationTrack));
            noTracksWarning.SetActive(AnimationManager.Instance.selectedAnimationClip.animationTracks.Count == 0);

            LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);

            animationPanel.HandleTrackAdded(newTrackEvent.animationTrack);

            // The cached position comes from the scroll rect of the current mode and is applied
            // after the scroll matchers finish.
            if (animationPanel.InGraph)
            {
                cachedScrollNormalizedPos = thisScrollRect.normalizedPosition;
            }
            else
            {
                cachedScrollNormalizedPos = dopeScrollView.normalizedPosition;
            }

            // In graph mode a new track that cannot be graphed gets a hidden row, and graphable
            // tracks the clip now reports as invalid are hidden too. The IsHidden check skips rows
            // that are already hidden.
            if (animationPanel.InGraph)
            {
                if (!newTrackEvent.animationTrack.IsGraphable())
                {
                    treeView.GetItem(new AnimationTrackCellTreeViewItemData(newTrackEvent.animationTrack)).view.Hide();
                }

                foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.GetInvalidAnimationTracks())
                {
                    if (track.IsGraphable() && !treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)).view.IsHidden)
                    {
                        treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)).view.Hide();
                    }
                }
            }
        }
        else if (baseEvent is UIEvent_AnimationTracksRemoved)
        {
            UIEvent_AnimationTracksRemoved removedTrackEvent = baseEvent as UIEvent_AnimationTracksRemoved;

            List<ITreeViewItemData> tracksToRemove = new List<ITreeViewItemData>();
            foreach (BotAnimationTrack track in removedTrackEvent.animationTracks)
            {
                tracksToRemove.Add(new AnimationTrackCellTreeViewItemData(track));
            }

            treeView.RemoveItems(tracksToRemove);
            noTracksWarning.SetActive(AnimationManager.Instance.selectedAnimationClip.animationTracks.Count == 0);
            LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);

            animationPanel.HandleTracksRemoved(removedTrackEvent.animationTracks);

            if (animationPanel.InGraph)
            {
                cachedScrollNormalizedPos = thisScrollRect.normalizedPosition;
            }
            else
            {
                cachedScrollNormalizedPos = dopeScrollView.normalizedPosition;
            }

            // This mirrors the creation path: once tracks are removed, graphable valid tracks
            // whose rows were hidden are shown again.
            if (animationPanel.InGraph)
            {
                foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.GetValidTracks())
                {
                    if (track.IsGraphable() && treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)).view.IsHidden)
                    {
                        treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)).view.Show();
                    }
                }
            }
        }
        else if (baseEvent is UIEvent_UndoStackChanged)
        {
            UIEvent_UndoStackChanged undoEvent = baseEvent as UIEvent_UndoStackChanged;
            // Apply replays the new indexes and Revert replays the old ones. No undo state is
            // registered here, since this change comes from the undo stack itself.
            if (undoEvent.commandState is AnimationTracksIndexesChangedCommandState)
            {
                AnimationTracksIndexesChangedCommandState indexChangeCommand = undoEvent.commandState as AnimationTracksIndexesChangedCommandState;
                if(undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply)
                {
                    foreach(BotAnimationTrack track in indexChangeCommand.newIndexes.Keys)
                    {
                        TonicTreeViewItem item = treeView.GetItem(new AnimationTrackCellTreeViewItemData(track));
                        treeView.ChangeItemIndex(item, indexChangeCommand.newIndexes[track], false);
                    }
                }
                else if(undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                {
                    foreach (BotAnimationTrack track in indexChangeCommand.oldIndexes.Keys)
                    {
                        TonicTreeViewItem item = treeView.GetItem(new AnimationTrackCellTreeViewItemData(track));
                        treeView.ChangeItemIndex(item, indexChangeCommand.oldIndexes[track], false);
                    }
                }
                else
                {
                    // Any other change type leaves HandleEvent entirely, so the removal, addition
                    // and retarget checks below do not run for this event.
                    return;
                }
                // These are the same follow-up steps as in handleTreeViewHierarchyChanged, minus
                // the undo registration.
                LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);

                //so that joints know which joints are next and previous, so they can calc correctly (nicely)
                animationPanel.HandleTrackIndexChanged();

                foreach (TonicTreeViewItem item in treeView.GetAllItemsInOrderedList())
                {
                    (item.view as AnimationTrackCell).UpdateColors();
                }

                EventsManager.Instance.SendEvent(new UIEvent_AnimationTracksIndexesChanged());
            }

            if(undoEvent.commandState is AnimationTracksRemovedCommandState)
            {
                // On revert, rows already present for the restored tracks are moved to their
                // recorded indexes; this step reorders rows and does not add them.
                if (undoEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                {
                    foreach (BotAnimationTrack track in (undoEvent.commandState as AnimationTracksRemovedCommandState).tracksAndIndexes.Keys)
                    {
                        treeView.ChangeItemIndex(treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)),
                            (undoEvent.commandState as AnimationTracksRemovedCommandState).tracksAndIndexes[track], false);
                    }
                }

                // The warning is refreshed for every change type except Apply.
                if(undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Apply)
                {
                    noTracksWarning.SetActive(AnimationManager.Instance.selectedAnimationClip.animationTracks.Count == 0);
                }
            }

            if (undoEvent.commandState is AnimationTrackAddedCommandState)
            {
                if (undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Apply)
                {
                    noTracksWarning.SetActive(AnimationManager.Instance.selectedAnimationClip.animationTracks.Count == 0);
                }
            }

            // Each retargeted track's row is rebuilt at the same sibling index. Re-adding the row
            // goes through CreateViewForItem, so the cell template is chosen again from the
            // track's current animatable. Selection is carried over, and tracks that have no row
            // are skipped.
            IEnumerable<AnimationTracksRetargetedCommandState> tracksRetargSECommands = StudioUndo.GetCommandStatesForUndoEvent<AnimationTracksRetargetedCommandState>(undoEvent);
            foreach (AnimationTracksRetargetedCommandState tracksRetargS in tracksRetargSECommands)
            {
                // ToList copies the keys, so the loop runs over a snapshot rather than the live
                // key collection.
                foreach (BotAnimationTrack track in tracksRetargS.newTargets.Keys.ToList())
                {
                    TonicTreeViewItem item = treeView.GetItem(new AnimationTrackCellTreeViewItemData(track));
                    if (item != null)
                    {
                        int itemIndex = treeView.GetItemSiblingIndex(item);
                        bool select = treeView.selectedItems.Contains(item);
                        treeView.RemoveItems(new List<TonicTreeViewItem>() { item });
                        treeView.AddItem(new AnimationTrackCellTreeViewItemData(track), null, itemIndex);

                        if (select)
                        {
                            treeView.AddSelection(new List<TonicTreeViewItem>() { (treeView.GetItem(new AnimationTrackCellTreeViewItemData(track))) });
                        }
                    }
                }
            }
        }
        else if (baseEvent is UIEvent_AnimationTrackExpansionChanged)
        {
            // Expansion changes only cache the scroll position; the rows are left as they are.
            if (animationPanel.InGraph)
            {
                cachedScrollNormalizedPos = thisScrollRect.normalizedPosition;
            }
            else
            {
                cachedScrollNormalizedPos = dopeScrollView.normalizedPosition;
            }
            return;
        }
    }

    /// <summary>
    /// Shows the rows of tracks that cannot be graphed, which graph and simulate modes hide, and
    /// sends wheel input to the dope scroll view.
    /// </summary>
    public void EnterDope()
    {
        AnimationManager.Instance.selectedAnimationClip.GetInvalidAnimationTracks();

        foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.animationTracks)
        {
            if (!track.IsGraphable())
            {
                treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)).view.Show();
            }
        }

        viewportPasser.SetTarget(dopeScrollView.gameObject);

        LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);
    }

    /// <summary>
    /// Rows of tracks that cannot be graphed are deselected before being hidden, so no hidden row
    /// stays selected, and wheel input goes to this object's scroll rect.
    /// </summary>
    public void EnterGraph()
    {
        AnimationManager.Instance.selectedAnimationClip.GetInvalidAnimationTracks();

        List<TonicTreeViewItem> tracksToDeselect = new List<TonicTreeViewItem>();

        foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.animationTracks)
        {
            if (!track.IsGraphable())
            {
                tracksToDeselect.Add(treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)));
            }
        }

        treeView.RemoveSelection(tracksToDeselect);

        foreach (TonicTreeViewItem item in tracksToDeselect)
        {
            item.view.Hide();
        }

        viewportPasser.SetTarget(gameObject);

        LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);
    }

    /// <summary>
    /// Deselects and hides the same rows as EnterGraph and sends wheel input to this object.
    /// </summary>
    public void EnterSimulate()
    {
        List<TonicTreeViewItem> tracksToDeselect = new List<TonicTreeViewItem>();

        foreach (BotAnimationTrack track in AnimationManager.Instance.selectedAnimationClip.animationTracks)
        {
            if (!track.IsGraphable())
            {
                tracksToDeselect.Add(treeView.GetItem(new AnimationTrackCellTreeViewItemData(track)));
            }
        }

        treeView.RemoveSelection(tracksToDeselect);

        foreach (TonicTreeViewItem item in tracksToDeselect)
        {
            item.view.Hide();
        }

        viewportPasser.SetTarget(gameObject);

        LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuild);
    }

    /// <summary>
    /// A movement track that has a parent dimensional track is looked up through the parent's row,
    /// and that row's cell measures the offset for the child. For example, child X of dimensional
    /// track D asks D's cell for X's offset.
    /// </summary>
    public float GetTrackLocalYOffset(BotAnimationTrack animationTrack)
    {
        BotAnimationTrack trackToCheck = animationTrack;
        if(animationTrack is MovementAnimationTrack && (animationTrack as MovementAnimationTrack).parentDimensionalTrack != null)
        {
            trackToCheck = (animationTrack as MovementAnimationTrack).parentDimensionalTrack;
        }

        return (treeView.GetItem(new AnimationTrackCellTreeViewItemData(trackToCheck)).view as AnimationTrackCell).GetKeyframeYLocalOffset(animationTrack);
    }

    /// <summary>
    /// Gets selected tracks in the tree view in the correct order
    /// </summary>
    public List<BotAnimationTrack> GetSelectedTracks()
    {
        List<BotAnimationTrack> selectedTracks = new List<BotAnimationTrack>();

        // Order follows treeView.selectedItems, and each selected item must hold
        // AnimationTrackCellTreeViewItemData.
        foreach(TonicTreeViewItem selected in treeView.selectedItems)
        {
            selectedTracks.Add((selected.data as AnimationTrackCellTreeViewItemData).track);
        }

        return selectedTracks;
    }

    /// <summary>
    /// Gets expanded tracks in the tree view in the correct order
    /// </summary>
    public List<BotAnimationTrack> GetExpandedTracks()
    {
        List<BotAnimationTrack> expandededTracks = new List<BotAnimationTrack>();

        // Rows are walked in tree order, so the result is in display order; each row's view must
        // be an AnimationTrackCell.
        foreach (TonicTreeViewItem item in treeView.GetAllItemsInOrderedList())
        {
            AnimationTrackCell cell = item.view as AnimationTrackCell;
            if (cell.isExpanded)
            {
                expandededTracks.Add(cell.animationTrack);
            }
        }

        return expandededTracks;
    }

    /// <summary>
    /// Picks the template from the runtime type of the track's animatable, and the first matching
    /// branch wins; a null animatable gets the empty template. Each template is activated only
    /// around Instantiate, so the clone starts active while the template stays hidden. An unmatched
    /// type logs an error and returns null.
    /// </summary>
    public TonicTreeViewItemView CreateViewForItem(ITreeViewItemData item)
    {
        BotAnimationTrack track = (item as AnimationTrackCellTreeViewItemData).track;

        if (track.animatable == null)
        {
            trackTemplateEmpty.gameObject.SetActive(true);
            GameObject newTrackCell = GameObject.Instantiate(trackTemplateEmpty.gameObject);
            trackTemplateEmpty.gameObject.SetActive(false);

            return newTrackCell.GetComponent<TonicTreeViewItemView>();
        }
        else if (track.animatable is ArticulationJoint)
        {
            trackTemplateJoint.gameObject.SetActive(true);
            GameObject newTrackCell = GameObject.Instantiate(trackTemplateJoint.gameObject);
            trackTemplateJoint.gameObject.SetActive(false);

            return newTrackCell.GetComponent<TonicTreeViewItemView>();
        }
        else if (track.animatable is CurvedEventCaster)
        {
            trackTemplateCurvedEvent.gameObject.SetActive(true);
            GameObject newTrackCell = GameObject.Instantiate(trackTemplateCurvedEvent.gameObject);
            trackTemplateCurvedEvent.gameObject.SetActive(false);

            return newTrackCell.GetComponent<TonicTreeViewItemView>();
        }
        else if (track.animatable is OnOffEventCaster)
        {
            trackTemplateOnOffEvent.gameObject.SetActive(true);
            GameObject newTrackCell = GameObject.Instantiate(trackTemplateOnOffEvent.gameObject);
            trackTemplateOnOffEvent.gameObject.SetActive(false);

            return newTrackCell.GetComponent<TonicTreeViewItemView>();
        }
        else if (track.animatable is TriggerEventCaster)
        {
            trackTemplateTriggerEvent.gameObject.SetActive(true);
            GameObject newTrackCell = GameObject.Instantiate(trackTemplateTriggerEvent.gameObject);
            trackTemplateTriggerEvent.gameObject.SetActive(false);

            return newTrackCell.GetComponent<TonicTreeViewItemView>();
        }
        else if (track.animatable is BotAudioEffector)
        {
            trackTemplateAudio.gameObject.SetActive(true);
            GameObject newTrackCell = GameObject.Instantiate(trackTemplateAudio.gameObject);
            trackTemplateAudio.gameObject.SetActive(false);

            return newTrackCell.GetComponent<TonicTreeViewItemView>();
        }
        else if (track.animatable is Motor)
        {
            trackTemplateMotor.gameObject.SetActive(true);
            GameObject newTrackCell = GameObject.Instantiate(trackTemplateMotor.gameObject);
            trackTemplateMotor.gameObject.SetActive(false);

            return newTrackCell.GetComponent<TonicTreeViewItemView>();
        }
        else if (track.animatable is PoseBlend)
        {
            trackTemplatePoseBlend.gameObject.SetActive(true);
            GameObject newTrackCell = GameObject.Instantiate(trackTemplatePoseBlend.gameObject);
            trackTemplatePoseBlend.gameObject.SetActive(false);

            return newTrackCell.GetComponent<TonicTreeViewItemView>();
        }

        Debug.LogError("Don't know how to make track cell for this track type");
        return null;
    }

    /// <summary>
    /// Both selection lists are ignored; soloed tracks are reset from the current track selection
    /// on every change.
    /// </summary>
    private void handleTreeViewSelectionChanged(List<TonicTreeViewItem> newSelection, List<TonicTreeViewItem> oldSelection)
    {
        AnimationManager.Instance.soloTracks.SetSoloedTracksToCurrentTrackSelection();
    }

    /// <summary>
    /// The position is restored into the scroll rect of the mode active now, not the mode active
    /// when it was cached, and is then cleared so it applies only once.
    /// </summary>
    private void OnScrollMatchersComplete()
    {
        if (cachedScrollNormalizedPos.HasValue)
        {
            if (animationPanel.InGraph)
            {
                thisScrollRect.normalizedPosition = cachedScrollNormalizedPos.Value;
            }
            else
            {
                dopeScrollView.normalizedPosition = cachedScrollNormalizedPos.Value;
            }
            cachedScrollNormalizedPos = null;
        }
    }
}
