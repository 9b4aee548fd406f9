/*
 * Moves the current keyframe selection through time and, in graph view, through movement value
 * while the user drags, and builds an undo record of the result. HandleDragStart must run first:
 * it resets the per-drag state, builds edit command states for the selected keyframes, computes
 * the frame clamp range and sets supressRecacheAutoX on the affected tracks. HandleDrag is then
 * called on each update to shift keyframes, temporarily remove unselected keyframes that a
 * selected one lands on, and send change events. HandleDragEnd recaptures every command state,
 * registers them as one wrapped command with StudioUndo, and clears supressRecacheAutoX on the
 * tracks of the current selection.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;

public class KeyframeDragHandler : MonoBehaviour, IEventResponder
{

    private static KeyframeDragHandler _instance;
    /// <summary>
    /// Lazily found singleton: the first read looks up a KeyframeDragHandler in the scene with
    /// FindObjectOfType and caches it, and later reads return the cached object.
    /// </summary>
    public static KeyframeDragHandler Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = FindObjectOfType<KeyframeDragHandler>();
            }
            return _instance;
        }
    }
    [SerializeField] TimeStampView timeStampView;
    [SerializeField] AnimationKeyframesView_Graph graphView;

    /// <summary>
    /// Frame and movement value reached by the previous update; each update shifts keyframes by the
    /// difference from these, not from the drag origin.
    /// </summary>
    int lastDraggedFrame;
    float lastDraggedMovement;

    bool inGraph;

    /// <summary>
    /// Clamp bounds for the cursor frame, set in HandleDragStart so that shifting the valid
    /// selected keyframes keeps them inside the clip.
    /// </summary>
    int minimumTargetFrame;
    int maximumTargetFrame;

    /// <summary>
    /// Unselected keyframes removed because a selected keyframe sits on their frame and track,
    /// grouped by track; it is registered for undo in HandleDragEnd.
    /// </summary>
    KeyframesRemovedCommandState finalObscuredKeyframesCommand;

    /// <summary>
    /// Selected keyframes whose track is listed by GetInvalidAnimationTracks; they are never
    /// shifted in frame or movement and are left out of the clamp range.
    /// </summary>
    List<BotKeyframe> selectedInvalidFrames;

    List<MovementKeyframeEditedCommandState> finalEditedMovementKeyframeCommands;
    List<AudioKeyframeEditedCommandState> finalEditedAudioKeyframeCommands;
    List<OnOffKeyframeEditedCommandState> finalEditedOnOffKeyframeCommands;
    List<TriggerKeyframeEditedCommandState> finalEditedTriggerKeyframeCommands;

    /// <summary>
    /// Keyframes currently removed from their track by the drag, mapped to that track so they can
    /// be added back if the selection moves off them.
    /// </summary>
    Dictionary<BotKeyframe, BotAnimationTrack> obscuredKeyframes = new Dictionary<BotKeyframe, BotAnimationTrack>();

    bool lockX;
    /// <summary>
    /// LockX and LockY exclude each other: setting one to true first sets the other to false. LockX
    /// stops movement changes in graph view and LockY stops frame changes.
    /// </summary>
    public bool LockX
    {
        get => lockX;
        set
        {
            if (value && LockY)
            {
                LockY = false;
            }
            lockX = value;
        }
    }

    bool lockY;
    public bool LockY
    {
        get => lockY;
        set
        {
            if (value && LockX)
            {
                LockX = false;
            }
            lockY = value;
        }
    }

    private void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDisable()
    {
        // Unlike OnEnable, this checks EventsManager.Instance for null before unregistering.
        if(EventsManager.Instance != null) EventsManager.Instance.RegisterResponder(this, false);
    }

    /// <summary>
    /// Tracks which view is active; only while inGraph does HandleDrag read the vertical mouse
    /// position as a movement value.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AnimationViewEnteredGraph)
        {
            inGraph = true;
        }
        else if (baseEvent is UIEvent_AnimationViewEnteredDope)
        {
            inGraph = false;
        }
    }


    /// <summary>
    /// Should be called when the KeyframeDragger initiates a drag.
    /// Should also be called if the keyframe move initiates a drag (such as during new keyframe creation).
    /// </summary>
    /// <param name="mousePositionInContainer">The current position of the mouse in the container.</param>
    /// <param name="useMousePosForTime">Whether to use the mouse position or the start frame for tracking the time of the keyframe.</param>
    /// <param name="startFrame">The keframe's starting frame.</param>
    /// <param name="dragMovementOrigin">The keyframe's starting position in movement space tracking.</param>
    public void HandleDragStart(Vector2 mousePositionInContainer, bool useMousePosForTime, int startFrame, float dragMovementOrigin)
    {
        // All per-drag state is replaced here, so HandleDrag and HandleDragEnd rely on this method
        // having run first for the current drag.
        obscuredKeyframes = new Dictionary<BotKeyframe, BotAnimationTrack>();
        finalObscuredKeyframesCommand = new KeyframesRemovedCommandState(new Dictionary<BotAnimationTrack, List<BotKeyframe>>(), new List<KeyframeInsertionNeighbor>());

        finalEditedMovementKeyframeCommands = new List<MovementKeyframeEditedCommandState>();
        finalEditedAudioKeyframeCommands = new List<AudioKeyframeEditedCommandState>();
        finalEditedOnOffKeyframeCommands = new List<OnOffKeyframeEditedCommandState>();
        finalEditedTriggerKeyframeCommands = new List<TriggerKeyframeEditedCommandState>();

        List<BotKeyframe> selectedFrames = new List<BotKeyframe>();
        // Each selected item is cast with as, so anything that is not a BotKeyframe becomes a null
        // entry.
        foreach (ISelectable selected in StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection)
        {
            selectedFrames.Add(selected as BotKeyframe);
        }

        //create commands and gather animation tracks
        List<BotAnimationTrack> selectedFramesAnimationTracks = new List<BotAnimationTrack>();
        selectedInvalidFrames = new List<BotKeyframe>();
        List<BotAnimationTrack> invalidTracks = AnimationManager.Instance.selectedAnimationClip.GetInvalidAnimationTracks();
        // Edit command states are built from each keyframe before the drag changes anything, and
        // HandleDragEnd calls Recapture on them. Tracks are gathered without duplicates so the
        // recache flag is set once per track.
        foreach (BotKeyframe keyframe in selectedFrames)
        {
            if (keyframe is MovementKeyframe)
            {
                finalEditedMovementKeyframeCommands.Add(new MovementKeyframeEditedCommandState(keyframe as MovementKeyframe));
            }
            if (keyframe is AudioKeyframe)
            {
                finalEditedAudioKeyframeCommands.Add(new AudioKeyframeEditedCommandState(keyframe as AudioKeyframe));
            }
            if (keyframe is OnOffKeyframe)
            {
                finalEditedOnOffKeyframeCommands.Add(new OnOffKeyframeEditedCommandState(keyframe as OnOffKeyframe));
            }
            if (keyframe is TriggerKeyframe)
            {
                finalEditedTriggerKeyframeCommands.Add(new TriggerKeyframeEditedCommandState(keyframe as TriggerKeyframe));
            }

            if (!selectedFramesAnimationTracks.Contains(keyframe.animationTrack))
            {
                selectedFramesAnimationTracks.Add(keyframe.animationTrack);
            }

            if(invalidTracks.Contains(keyframe.animationTrack))
            {
                selectedInvalidFrames.Add(keyframe);
            }
        }

        lastDraggedMovement = dragMovementOrigin;

        if (useMousePosForTime)
        {
            // With useMousePosForTime the cursor's frame becomes the reference, otherwise
            // startFrame does; later deltas are measured from this value.
            lastDraggedFrame = timeStampView.GetFrameFromRectTransformPosition(mousePositionInContainer.x);
        }
        else
        {
            lastDraggedFrame = startFrame;
        }
        int minimumFrame = startFrame;//initialize to the minimum possible
        int maximumFrame = AnimationManager.Instance.selectedAnimationClip.durationInFrames;//initialize to the maximum possible

        int? minimumDeltaFrame = null;
        int? maximumDeltaFrame = null;



        // Finds the earliest and latest frame among the valid selected keyframes; invalid ones are
        // skipped because they never move.
        foreach (BotKeyframe keyframe in selectedFrames)
        {
            if (!selectedInvalidFrames.Contains(keyframe))
            {
                if (minimumDeltaFrame == null || keyframe.Frame < minimumDeltaFrame)
                {
                    minimumDeltaFrame = keyframe.Frame;
                }

                if (maximumDeltaFrame == null || keyframe.Frame > maximumDeltaFrame)
                {
                    maximumDeltaFrame = keyframe.Frame;
                }
            }
        }
        // Example: startFrame 10, valid keys at frames 5 and 20, clip duration 100 give
        // minimumTargetFrame 10 - 5 = 5 and maximumTargetFrame 10 + 100 - 20 = 90. If every
        // selected keyframe is invalid, both deltas count as 0, giving 10 and 110.
        minimumTargetFrame = minimumFrame - (minimumDeltaFrame ?? 0);
        maximumTargetFrame = minimumFrame + maximumFrame - (maximumDeltaFrame ?? 0);

        foreach (BotAnimationTrack track in selectedFramesAnimationTracks)
        {
            // The flag stays set for the whole drag and is cleared in HandleDragEnd.
            track.supressRecacheAutoX = true;
        }
    }


    /// <summary>
    /// Should be called when the KeyframeDragger handles a drag update.
    /// Should also be called if the keyframe move handles a drag update (such as during new keyframe creation).
    /// </summary>
    /// <param name="mousePositionInContainer">The current position of the mouse in the container.</param>
    public void HandleDrag(Vector2 mousePositionInContainer)
    {
        //fill out selected and skip selectables
        List<BotKeyframe> selectedFrames = new List<BotKeyframe>();
        // The selection and the unselected selectables are read fresh on each update, so changes
        // to the selection during a drag are picked up.
        foreach (ISelectable selected in StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection)
        {
            selectedFrames.Add(selected as BotKeyframe);
        }

        List<BotKeyframe> skippedFrames = new List<BotKeyframe>();
        foreach (ISelectable skipped in StudioSelectionManager.Instance.KeyframeSelectionSet.GetUnselectedSelectables())
        {
            skippedFrames.Add(skipped as BotKeyframe);
        }

        bool changedMovement = false;
        bool changedFrame = false;
        if (inGraph)
        {
            // Example: lastDraggedMovement 0.4 and a mouse height that maps to 0.55 give a delta
            // of 0.15, added through ModifyMovement to each valid selected MovementKeyframe.
            float triggeredMovement = graphView.GetMovementFromYPositionInRect(mousePositionInContainer.y);
            float movementDeltaForAll = triggeredMovement - lastDraggedMovement;
            if (!LockX)
            {
                // changedMovement uses Mathf.Approximately, so a tiny float change still applies
                // the delta but does not count as a change for the event branch below.
                if (!Mathf.Approximately(lastDraggedMovement, triggeredMovement))
                {
                    changedMovement = true;
                }
                foreach (BotKeyframe key in selectedFrames)
                {
                    if(key is MovementKeyframe && !selectedInvalidFrames.Contains(key))(key as MovementKeyframe).ModifyMovement(movementDeltaForAll);

                }
                lastDraggedMovement = triggeredMovement;
            }


        }

        int newFrame = timeStampView.GetFrameFromRectTransformPosition(mousePositionInContainer.x);
        // The cursor frame is clamped to the range from HandleDragStart before the delta is taken.
        newFrame = Mathf.Clamp(newFrame, minimumTargetFrame, maximumTargetFrame);

        // Frame changes happen only when LockY is off and the clamped frame differs from the
        // previous update's frame.
        if (!LockY && newFrame != lastDraggedFrame)
        {
            changedFrame = true;
            int deltaFrame = newFrame - lastDraggedFrame;

            int durationInFrames = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
            // Checks every valid key before moving any of them. Example: delta 3, duration 100, a
            // key at frame 98 would reach 101, so the method returns here with no key moved,
            // lastDraggedFrame unchanged, and no events or jog for this update.
            foreach (BotKeyframe key in selectedFrames)
            {
                if (!selectedInvalidFrames.Contains(key))
                {
                    int newKeyFrame = key.Frame + deltaFrame;
                    if (newKeyFrame < 0 || newKeyFrame > durationInFrames)
                    {
                        return;
                    }
                }
            }


            // Recorded only after the bounds check passes, so a rejected update is measured again
            // from the same frame next time.
            lastDraggedFrame = newFrame;

            //send out edited events for any selected movement handles to recapture their handle distance
            List<MovementKeyframe> recapList = new List<MovementKeyframe>();
            // Collects LinearBoth movement keyframes that are selected or that neighbour a
            // selected keyframe before it moves, without duplicates; later steps add the new
            // neighbours.
            foreach (BotKeyframe key in selectedFrames)
            {
                if(key is MovementKeyframe && (key as MovementKeyframe).HandleType == MovementKeyframe.KeyframeHandleType.LinearBoth && !recapList.Contains(key as MovementKeyframe)) recapList.Add(key as MovementKeyframe);

                BotKeyframe keyBefore = key.animationTrack.GetKeyframeBeforeKeyframe(key);
                if (keyBefore != null && keyBefore is MovementKeyframe && (keyBefore as MovementKeyframe).HandleType == MovementKeyframe.KeyframeHandleType.LinearBoth && !recapList.Contains(keyBefore as MovementKeyframe)) recapList.Add(keyBefore as MovementKeyframe);

                BotKeyframe keyAfter = key.animationTrack.GetKeyframeAfterKeyframe(key);
                if (keyAfter != null && keyAfter is MovementKeyframe && (keyAfter as MovementKeyframe).HandleType == MovementKeyframe.KeyframeHandleType.LinearBoth && !recapList.Contains(keyAfter as MovementKeyframe)) recapList.Add(keyAfter as MovementKeyframe);
            }

            //execute the drag

            foreach (BotKeyframe keyframe in selectedFrames)
            {
                if (!selectedInvalidFrames.Contains(keyframe))
                {
                    // The shift is applied to each valid keyframe; invalid ones stay at their
                    // frame but are still in selectedFrames for the overlap checks below.
                    keyframe.Frame += deltaFrame;
                }
            }


            // Selected keyframes grouped by track after the shift; used to test whether obscured
            // keyframes are still covered and to send change events.
            Dictionary<BotAnimationTrack, List<BotKeyframe>> allSelectedTracksToNewFrames = AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(selectedFrames);

            //if any of the keyframes we were tracking before are in the selection, and they are no longer at the same frame
            //as the selected keyframe, remove them from the tracking
            Dictionary<BotAnimationTrack, List<BotKeyframe>> obscuredKeysToRemove = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
            // An obscured keyframe stays hidden only while some selected keyframe on its track has
            // the same frame; otherwise it is queued to be restored.
            foreach (KeyValuePair<BotKeyframe, BotAnimationTrack> pair in obscuredKeyframes)
            {
                bool stillOverlapping = false;
                foreach (BotKeyframe key in allSelectedTracksToNewFrames[pair.Value])
                {
                    if (key.Frame == pair.Key.Frame)
                    {
                        stillOverlapping = true;
                        break;
                    }
                }
                if (!stillOverlapping)
                {
                    if (!obscuredKeysToRemove.ContainsKey(pair.Value)) obscuredKeysToRemove.Add(pair.Value, new List<BotKeyframe>());
                    if (!obscuredKeysToRemove[pair.Value].Contains(pair.Key)) obscuredKeysToRemove[pair.Value].Add(pair.Key);
                }
            }

            if (obscuredKeysToRemove.Count > 0)
            {
                foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> pair in obscuredKeysToRemove)
                {
                    foreach (BotKeyframe keyToRemove in pair.Value)
                    {
                        obscuredKeyframes.Remove(keyToRemove);
                    }
                    // Restored keyframes go back into their track and out of the pending removal
                    // command, so a keyframe passed over during the drag is not recorded as
                    // removed.
                    pair.Key.AddKeyframes(pair.Value);

                    if (finalObscuredKeyframesCommand.tracksToKeyframes.ContainsKey(pair.Key))
                    {
                        foreach (BotKeyframe keyToRemove in pair.Value)
                        {
                            if (finalObscuredKeyframesCommand.tracksToKeyframes[pair.Key].Contains(keyToRemove)) finalObscuredKeyframesCommand.tracksToKeyframes[pair.Key].Remove(keyToRemove);
                        }
                    }
                }
            }





            //remove unselected frames that the selected keyframes overlap and track them
            //need to check against whole selected tracks compilation.

            List<BotKeyframe> skippedKeyframesToRemove = new List<BotKeyframe>();
            // An unselected keyframe is obscured when any selected keyframe, valid or invalid,
            // shares both its frame and its track; the inner break stops at the first match.
            foreach (BotKeyframe skippedKeyframe in skippedFrames)
            {
                foreach (BotKeyframe selectedKeyframe in selectedFrames)
                {
                    BotAnimationTrack skipTrack = skippedKeyframe.animationTrack;
                    BotAnimationTrack selectTrack = selectedKeyframe.animationTrack;
                    if (skippedKeyframe.Frame == selectedKeyframe.Frame && skipTrack == selectTrack)
                    {
                        skippedKeyframesToRemove.Add(skippedKeyframe);
                        break;
                    }
                }
            }

            if (skippedKeyframesToRemove.Count > 0)
            {
                foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> pair in AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(skippedKeyframesToRemove))
                {
                    foreach (BotKeyframe keyToRemove in pair.Value)
                    {
                        // Each removed keyframe is recorded with its track so it can be restored
                        // later.
                        obscuredKeyframes.Add(keyToRemove, pair.Key);
                    }
                    pair.Key.RemoveKeyframes(pair.Value);

                    // The first removal on a track stores the list from GetTracksForKeyframes;
                    // later removals add only keyframes not already listed.
                    if(!finalObscuredKeyframesCommand.tracksToKeyframes.ContainsKey(pair.Key))
                    {
                        finalObscuredKeyframesCommand.tracksToKeyframes.Add(pair.Key, pair.Value);
                    }
                    else
                    {
                        foreach(BotKeyframe keyToRemove in pair.Value)
                        {
                            if (!finalObscuredKeyframesCommand.tracksToKeyframes[pair.Key].Contains(keyToRemove)) finalObscuredKeyframesCommand.tracksToKeyframes[pair.Key].Add(keyToRemove);
                        }
                    }
                }
            }


            //remove any movement keyframe tracking that may have changed
            foreach (BotKeyframe selectedKeyframe in selectedFrames)
            {
                BotKeyframe previousKeyframeTrack = selectedKeyframe.animationTrack.GetKeyframeBeforeKeyframe(selectedKeyframe);
                if(previousKeyframeTrack != null && previousKeyframeTrack is MovementKeyframe && (previousKeyframeTrack as MovementKeyframe).HandleType == MovementKeyframe.KeyframeHandleType.LinearBoth && !recapList.Contains(previousKeyframeTrack as MovementKeyframe)) recapList.Add(previousKeyframeTrack as MovementKeyframe);

                BotKeyframe nextKeyframeTrack = selectedKeyframe.animationTrack.GetKeyframeAfterKeyframe(selectedKeyframe);
                if (nextKeyframeTrack != null && nextKeyframeTrack is MovementKeyframe && (nextKeyframeTrack as MovementKeyframe).HandleType == MovementKeyframe.KeyframeHandleType.LinearBoth && !recapList.Contains(nextKeyframeTrack as MovementKeyframe)) recapList.Add(nextKeyframeTrack as MovementKeyframe);
            }

            //send out edited events for any selected movement handles to recapture their handle distance
            foreach (MovementKeyframe movKey in recapList)
            {
                // Each collected keyframe is rebalanced, and any keyframe not yet covered by a
                // movement command gets one now so HandleDragEnd records its handle change too.
                movKey.ReballanceAutoBezier(false);

                //add the movement keyframe edited command state substates
                if (!MovementCommandsContainsKeyframe(movKey)) finalEditedMovementKeyframeCommands.Add(new MovementKeyframeEditedCommandState(movKey));
            }



            //send out events to play audio the relevant times.
            foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> pair in allSelectedTracksToNewFrames)
            {
                // Keyframes on each changed track are sorted before the change event is sent.
                pair.Key.SortKeyframes();

                List<BotKeyframe> keyList = pair.Value;
                foreach (BotKeyframe skippedKey in keyList)
                {
                    if (skippedKey.animationTrack == pair.Key && !keyList.Contains(skippedKey))
                    {
                        keyList.Add(skippedKey);
                    }
                }

                //send event for the ones we are keeping
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(pair.Key, keyList, true));
            }
            AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime(true, false);
        }
        else if (changedMovement)
        {
            //this will result in tracking updates for new audio events if there are any, as well as an update to the movement keyframe handle view
            foreach (KeyValuePair<BotAnimationTrack, List<BotKeyframe>> pair in AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(selectedFrames))
            {
                // Reached only when the frame did not change, so the event covers the movement
                // edit alone, grouped by track.
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(pair.Key, pair.Value, false));
            }
        }
        // Jogs playback to the current time whenever this update changed the frame or the
        // movement.
        if(changedFrame || changedMovement)AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime(true, false);
    }


    /// <summary>
    /// Should be called when the KeyframeDragger handles a drag end.
    /// Should also be called if the keyframe move handles a drag end update (such as after new keyframe creation).
    /// </summary>
    public void HandleDragEnd()
    {
        //track the final state
        foreach(AudioKeyframeEditedCommandState ecs in finalEditedAudioKeyframeCommands)
        {
            // Recapture runs on every command state built during the drag, including those added
            // in HandleDrag for rebalanced neighbours.
            ecs.Recapture();
        }

        foreach (MovementKeyframeEditedCommandState ecs in finalEditedMovementKeyframeCommands)
        {
            ecs.Recapture();
        }

        foreach (OnOffKeyframeEditedCommandState ecs in finalEditedOnOffKeyframeCommands)
        {
            ecs.Recapture();
        }

        foreach (TriggerKeyframeEditedCommandState ecs in finalEditedTriggerKeyframeCommands)
        {
            ecs.Recapture();
        }

        // Edit commands are gathered in the order audio, movement, on/off, trigger, followed by
        // the removal command, and registered together under the name "Keyframe Edited".
        List<ICommandState> editedCommands = new List<ICommandState>();
        editedCommands.AddRange(finalEditedAudioKeyframeCommands);
        editedCommands.AddRange(finalEditedMovementKeyframeCommands);
        editedCommands.AddRange(finalEditedOnOffKeyframeCommands);
        editedCommands.AddRange(finalEditedTriggerKeyframeCommands);

        // Always added, even when no keyframe was obscured during the drag.
        editedCommands.Add(finalObscuredKeyframesCommand);

        StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(editedCommands, "Keyframe Edited"));



        // Tracks are found from the selection at drag end, and for each one supressRecacheAutoX is
        // set back to false.
        List<BotKeyframe> selectedFrames = new List<BotKeyframe>();
        foreach (ISelectable selected in StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection)
        {
            selectedFrames.Add(selected as BotKeyframe);
        }

        List<BotAnimationTrack> selectedFramesAnimationTracks = new List<BotAnimationTrack>();
        foreach (BotKeyframe keyframe in selectedFrames)
        {
            if (!selectedFramesAnimationTracks.Contains(keyframe.animationTrack))
            {
                selectedFramesAnimationTracks.Add(keyframe.animationTrack);
            }

        }

        foreach (BotAnimationTrack track in selectedFramesAnimationTracks)
        {
            track.supressRecacheAutoX = false;
        }


    }

    /// <summary>
    /// Compares each command state's keyframe with the given keyframe, returning at the first
    /// match; this keeps one movement command per keyframe.
    /// </summary>
    bool MovementCommandsContainsKeyframe(MovementKeyframe keyframe)
    {
        foreach (MovementKeyframeEditedCommandState ecs in finalEditedMovementKeyframeCommands)
        {
            if (ecs.keyframe == keyframe) return true;
        }
        return false;
    }
}
