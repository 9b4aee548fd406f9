/*
 * Draws one master keyframe view for each frame where any monitored track has a keyframe, and
 * keeps those views in step with track edits, undo and redo, zoom and keyframe selection.
 * framesToTracks records which monitored tracks have a keyframe on each frame. A frame keeps its
 * view only while that list is non-empty, and HandleTrackKeyframesChanged re-syncs one track at a
 * time against this state. Selecting a master view selects every BotKeyframe on its frame. A
 * master view shows as selected only when all of them are selected.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class AnimationMasterKeyframesView : MonoBehaviour, IEventResponder {
    [SerializeField] private GameObject keyframeTemplate = default;
    [SerializeField] private TimeStampView timeStampView = default;

    public List<BotAnimationTrack> tracksToMonitor;
    /// <summary>
    /// Frame to its single view. GetFrameForView searches this map in reverse.
    /// </summary>
    private Dictionary<int, AnimationMasterKeyframeView> framesToKeyframeView = new Dictionary<int, AnimationMasterKeyframeView>();
    /// <summary>
    /// Frame to the monitored tracks that have a keyframe there. It has the same keys as
    /// framesToKeyframeView.
    /// </summary>
    private Dictionary<int, List<BotAnimationTrack>> framesToTracks = new Dictionary<int, List<BotAnimationTrack>>();

    /// <summary>
    /// Registers for events before the tracks are built, then follows the keyframe selection set so
    /// SetSelected stays current.
    /// </summary>
    public void Configure(List<BotAnimationTrack> startingTracks) {
        EventsManager.Instance.RegisterResponder(this);
        SetTracks(startingTracks);
        StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged += OnKeyframeSelectionChanged;
    }

    public void SetTracks(List<BotAnimationTrack> newTracks) {
        // Inside this class Destroy(obj) resolves to Object.Destroy, not the parameterless Destroy
        // below.
        foreach (var item in framesToKeyframeView) {
            Destroy(item.Value.gameObject);
        }
        framesToKeyframeView = new Dictionary<int, AnimationMasterKeyframeView>();
        framesToTracks = new Dictionary<int, List<BotAnimationTrack>>();
        // The list is copied, so later changes to the caller's list do not alter what is
        // monitored.
        tracksToMonitor = new List<BotAnimationTrack>();
        tracksToMonitor.AddRange(newTracks);
        foreach (BotAnimationTrack track in tracksToMonitor) {
            HandleTrackKeyframesChanged(track);
        }
    }

    public void AddTrack(BotAnimationTrack track) {
        // Tracks already monitored are ignored, so a track is never counted twice on a frame.
        if (!tracksToMonitor.Contains(track)) {
            tracksToMonitor.Add(track);
            HandleTrackKeyframesChanged(track);
            UpdateSelectionStates();
        }
    }

    public void RemoveTracks(List<BotAnimationTrack> tracks) {
        foreach (BotAnimationTrack track in tracks) {
            if (tracksToMonitor.Contains(track)) {
                tracksToMonitor.Remove(track);
            }
        }

        // With nothing left to monitor, every view and mapping is dropped outright.
        if (tracksToMonitor.Count == 0) {
            foreach (var item in framesToKeyframeView) {
                Destroy(item.Value.gameObject);
            }
            framesToKeyframeView = new Dictionary<int, AnimationMasterKeyframeView>();
            framesToTracks = new Dictionary<int, List<BotAnimationTrack>>();
        }
        else {
            // Removed tracks now take the unmonitored branch of HandleTrackKeyframesChanged, which
            // strips them from the frames of their current keyframes. Every remaining track is
            // then re-synced from its own keyframes.
            foreach (BotAnimationTrack track in tracks) {
                HandleTrackKeyframesChanged(track);
            }

            foreach (BotAnimationTrack track in tracksToMonitor) {
                HandleTrackKeyframesChanged(track);
            }
        }

        UpdateSelectionStates();
    }

    /// <summary>
    /// The singletons may already be gone during teardown, hence the null checks.
    /// </summary>
    public void Destroy() {
        if (EventsManager.Instance != null) {
            EventsManager.Instance.RegisterResponder(this, false);
        }
        if (StudioSelectionManager.Instance != null) {
            StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged -= OnKeyframeSelectionChanged;
        }
    }

    public void OnDestroy() {
        Destroy();
    }

    public void HandleEvent(BaseEvent baseEvent) {
        switch (baseEvent) {
            case UIEvent_AnimationKeyframesAddedToTrack e: {
                    HandleTrackKeyframesChanged(e.animationTrack);
                    UpdateSelectionStates();
                    break;
                }
            case UIEvent_AnimationKeyframesChanged e: {
                    HandleTrackKeyframesChanged(e.animationTrack);
                    UpdateSelectionStates();
                    break;
                }
            case UIEvent_AnimationKeyframesRemovedFromTrack e: {
                    HandleTrackKeyframesChanged(e.animationTrack);
                    UpdateSelectionStates();
                    break;
                }
            case UIEvent_UndoStackChanged e: {
                    if (StudioUndo.CommandStateIsOrContainsType<KeyframeEditedCommandState>(e.commandState)) {
                        // Only change types other than Register refresh the views. Each affected
                        // track is collected once, so a compound command touching many keyframes
                        // on one track re-syncs it only once.
                        if (e.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register) {
                            List<KeyframeEditedCommandState> allCommands = StudioUndo.GetCommandStates<KeyframeEditedCommandState>(e.commandState);
                            List<BotAnimationTrack> updatedTracks = new List<BotAnimationTrack>();
                            foreach (KeyframeEditedCommandState command in allCommands) {
                                if (!updatedTracks.Contains(command.GetKeyframe().animationTrack)) {
                                    updatedTracks.Add(command.GetKeyframe().animationTrack);
                                }
                            }
                            foreach (BotAnimationTrack track in updatedTracks) {
                                HandleTrackKeyframesChanged(track);
                            }
                            UpdateSelectionStates();
                        }

                    }
                    break;
                }
            case UIEvent_AnimationTimeFrameZoomChanged _: {
                    // Only x changes with zoom. Each view keeps its own y.
                    foreach (int key in framesToKeyframeView.Keys) {
                        (framesToKeyframeView[key].transform as RectTransform).anchoredPosition = new Vector2(timeStampView.GetRectTransformPositionFromFrame(key), (framesToKeyframeView[key].transform as RectTransform).anchoredPosition.y);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Example: track A has keys at 10 and 20 and track B at 20, so the map is {10:[A], 20:[A,B]}.
    /// A's key moves from 20 to 30. The new frames are [10,30] and the known frames [10,20]. Frame
    /// 20 loses A and becomes [B], so nothing is emptied. Frame 30 is unknown, so a view is spawned
    /// and the map becomes {10:[A], 20:[B], 30:[A]}.
    /// </summary>
    private void HandleTrackKeyframesChanged(BotAnimationTrack animationTrack) {
        List<int> newKeyframesFromTrack = new List<int>();
        foreach (var item in animationTrack.keyframes) {
            newKeyframesFromTrack.Add(item.Frame);
        }
        // This is a snapshot taken before any removal. The creation step below compares against
        // it, not against the live map.
        List<int> knownFrames = framesToKeyframeView.Keys.ToList();

        if (!tracksToMonitor.Contains(animationTrack)) {
            // An unmonitored track is only stripped from the frames it currently has keys on.
            foreach (var kfFrame in newKeyframesFromTrack) {
                if (framesToTracks.ContainsKey(kfFrame) && framesToTracks[kfFrame].Contains(animationTrack)) {
                    framesToTracks[kfFrame].Remove(animationTrack);
                }
            }
        }
        else {
            foreach (var knownFrame in knownFrames) {
                if (!newKeyframesFromTrack.Contains(knownFrame)) {
                    if (framesToTracks[knownFrame].Contains(animationTrack)) {
                        framesToTracks[knownFrame].Remove(animationTrack);
                    }
                }
            }

        }

        //remove keyframes with no tracks
        List<int> framesToRemove = new List<int>();
        // Any frame left with no track loses its view and both map entries.
        foreach (var frame in knownFrames) {
            if (framesToTracks[frame].Count == 0) {
                framesToRemove.Add(frame);
            }
        }

        foreach (var frame in framesToRemove) {
            Destroy(framesToKeyframeView[frame].gameObject);
            framesToKeyframeView.Remove(frame);
            framesToTracks.Remove(frame);
        }

        if (tracksToMonitor.Contains(animationTrack)) {
            foreach (var kfFrame in newKeyframesFromTrack) {
                if (!knownFrames.Contains(kfFrame)) {
                    GameObject newKeyframeView = Instantiate(keyframeTemplate, transform);
                    newKeyframeView.SetActive(true);
                    framesToKeyframeView.Add(kfFrame, newKeyframeView.GetComponent<AnimationMasterKeyframeView>());
                    (newKeyframeView.transform as RectTransform).anchoredPosition = new Vector2(timeStampView.GetRectTransformPositionFromFrame(kfFrame), (newKeyframeView.transform as RectTransform).anchoredPosition.y);
                    if (!framesToTracks.ContainsKey(kfFrame)) {
                        framesToTracks.Add(kfFrame, new List<BotAnimationTrack>());
                    }
                }

                if (!framesToTracks[kfFrame].Contains(animationTrack)) {
                    framesToTracks[kfFrame].Add(animationTrack);
                }
            }

        }

    }

    public void HandleMasterKeyframeMouseDown(AnimationMasterKeyframeView view, bool add, bool toggle) {
        int frame = GetFrameForView(view);
        List<BotKeyframe> botKeyframes = GetBotKeyframesForFrame(frame);

        List<ISelectable> toSelectThis = new List<ISelectable>();
        foreach (var item in botKeyframes) {
            toSelectThis.Add(item);
        }

        // Add extends the selection, and toggle removes the frame's keys only when all are already
        // selected. A plain click replaces the selection only if the frame is not already fully
        // selected, so clicking inside an existing multi-selection keeps it.
        if (add) {
            StudioSelectionManager.Instance.KeyframeSelectionSet.AddToSelection(toSelectThis);
        }
        else if (toggle) {
            if (AllKeyframesInFrameSelected(frame)) {
                StudioSelectionManager.Instance.KeyframeSelectionSet.RemoveFromSelection(toSelectThis);
            }
            else {
                StudioSelectionManager.Instance.KeyframeSelectionSet.AddToSelection(toSelectThis);
            }
        }
        else {
            if (!AllKeyframesInFrameSelected(frame)) {
                StudioSelectionManager.Instance.KeyframeSelectionSet.SetSelection(toSelectThis);
            }
        }
    }

    public List<BotKeyframe> GetBotKeyframesForView(AnimationMasterKeyframeView view) {
        return GetBotKeyframesForFrame(GetFrameForView(view));
    }

    public List<BotKeyframe> GetBotKeyframesForFrame(int frame) {
        List<BotKeyframe> botKeyframes = new List<BotKeyframe>();
        // Indexing throws KeyNotFoundException for a frame with no entry.
        foreach (BotAnimationTrack track in framesToTracks[frame]) {
            botKeyframes.Add(track.GetKeyframeFromFrame(frame));
        }

        return botKeyframes;
    }

    public bool AllKeyframesInFrameSelected(int frame) {
        List<BotKeyframe> botKeyframes = GetBotKeyframesForFrame(frame);
        // An empty frame counts as fully selected.
        bool allSelected = true;
        foreach (var item in botKeyframes) {
            if (!StudioSelectionManager.Instance.KeyframeSelectionSet.itemIsSelected(item)) {
                allSelected = false;
                break;
            }
        }

        return allSelected;
    }

    private void OnKeyframeSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected) {
        UpdateSelectionStates();
    }

    private void UpdateSelectionStates() {
        foreach (var kvp in framesToKeyframeView) {
            kvp.Value.SetSelected(AllKeyframesInFrameSelected(kvp.Key));
        }
    }

    public int GetFrameForView(AnimationMasterKeyframeView view) {
        // This is a linear reverse lookup. An unmapped view logs an error and falls back to frame
        // 0.
        foreach (var br in framesToKeyframeView.Keys) {
            if (framesToKeyframeView[br] == view) {
                return br;
            }
        }

        Debug.LogError("Cannot find frame for view");
        return 0;
    }

    public void SetDraggedKeyframeView(AnimationMasterKeyframeView view) {
        int frame = GetFrameForView(view);

        // Spawns a replacement for the dragged view and remaps the frame to it, leaving the
        // dragged view unmapped. The replacement starts selected, since a dragged frame is part of
        // the selection.
        GameObject newKeyframeView = Instantiate(keyframeTemplate, transform);
        newKeyframeView.SetActive(true);
        framesToKeyframeView.Remove(frame);
        framesToKeyframeView.Add(frame, newKeyframeView.GetComponent<AnimationMasterKeyframeView>());
        (newKeyframeView.transform as RectTransform).anchoredPosition = new Vector2(timeStampView.GetRectTransformPositionFromFrame(frame), (newKeyframeView.transform as RectTransform).anchoredPosition.y);
        framesToKeyframeView[frame].SetSelected(true);
    }
}
