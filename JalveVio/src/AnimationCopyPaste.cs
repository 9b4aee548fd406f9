/*
 * Copies the keyframes selected in the studio and pastes them at the selected frame. They go
 * either into selected tracks of the same animatable type, or into matching or newly created
 * tracks of the selected clip. CopySelectedFrames fills copiedKeyframes, which PasteCopiedFrames
 * later reads. PasteCopiedFrames groups the keyframes by track, picks a target track for each
 * group and hands each target and its keyframes to AddKeyframesToTrack. The per-track PasteResults
 * are merged into one, from which a single undo entry and the new keyframe selection are built.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class AnimationCopyPaste
{

    /// <summary>
    /// Holds the last copy. It is replaced only when a copy runs with a non-empty keyframe
    /// selection, and AddKeyframesToTrack also reads it to find the earliest copied frame.
    /// </summary>
    public List<BotKeyframe> copiedKeyframes = new List<BotKeyframe>();

    /// <summary>
    /// An empty selection leaves the previous copy in place. Keyframes are stored by reference, not
    /// cloned, so later edits to them show up in the next paste.
    /// </summary>
    public void CopySelectedFrames()
    {
        if (StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection.Count > 0)
        {
            copiedKeyframes = new List<BotKeyframe>();
            foreach (ISelectable selected in StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection)
            {
                // Keyframes on tracks with no animatable are left out, since pasting needs the
                // animatable to match target tracks by type or to create a new track.
                if ((selected as BotKeyframe).animationTrack.animatable != null)
                {
                    copiedKeyframes.Add(selected as BotKeyframe);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when nothing has been copied. Otherwise the paste is registered as one undo
    /// step, and the added or overwritten keyframes become the new keyframe selection.
    /// </summary>
    public void PasteCopiedFrames()
    {
        if (copiedKeyframes.Count == 0)
        {
            return;
        }

        // Groups the copied keyframes by their track, asking the clip of the first copied keyframe
        // to do the grouping.
        Dictionary<BotAnimationTrack, List<BotKeyframe>> copiedTracksAndKeyframes = copiedKeyframes[0].animationTrack.parentClip.GetTracksForKeyframes(copiedKeyframes);

        List<BotAnimationTrack> selectedValidTracks = new List<BotAnimationTrack>();
        // Only selected tracks that have an animatable can receive a targeted paste; other
        // selected tracks are ignored.
        foreach (ISelectable selected in StudioSelectionManager.Instance.AnimationTrackSelectionSet.currentSelection)
        {
            if ((selected as BotAnimationTrack).animatable != null)
            {
                selectedValidTracks.Add(selected as BotAnimationTrack);
            }
        }

        // pasteResult stays null until the first per-track result arrives, which then becomes the
        // accumulator that later results are merged into.
        PasteResult pasteResult = null;
        DimensionalAnimationTrack soloDimensionalTrack = null;
        // Ends with soloDimensionalTrack set only if every copied track is an internal movement
        // track of one and the same dimensional track. A non-movement track, a movement track
        // without a parent, or a second parent clears it and stops the scan. Example: copied
        // tracks X and Y of one dimensional track give that track; X of one and Y of another give
        // null.
        foreach (BotAnimationTrack copiedTrack in copiedTracksAndKeyframes.Keys)
        {
            if (copiedTrack is MovementAnimationTrack && (copiedTrack as MovementAnimationTrack).parentDimensionalTrack != null)
            {
                if (soloDimensionalTrack == null)
                {
                    soloDimensionalTrack = (copiedTrack as MovementAnimationTrack).parentDimensionalTrack;
                    continue;
                }
                if ((copiedTrack as MovementAnimationTrack).parentDimensionalTrack == soloDimensionalTrack)
                {
                    continue;
                }
                soloDimensionalTrack = null;
                break;
            }
            soloDimensionalTrack = null;
            break;
        }


        // Targeted paste into selected tracks happens only when a valid track is selected and the
        // copy spans one track or one dimensional track. Otherwise the keyframes go into
        // equivalent tracks of the selected clip.
        if (selectedValidTracks.Count > 0 && (copiedTracksAndKeyframes.Count == 1 || soloDimensionalTrack != null))
        {
            // Checked first, so a copy from one internal track is pasted by index into matching
            // dimensional tracks rather than through the single-track branch.
            if (soloDimensionalTrack != null)
            {
                foreach (BotAnimationTrack selectedTrack in selectedValidTracks)
                {
                    // Matching is by animatable type, not by instance, so one copy can be pasted
                    // onto several selected tracks of the same kind.
                    if (selectedTrack.animatable.GetType() == soloDimensionalTrack.animatable.GetType())
                    {
                        foreach (BotAnimationTrack copiedTrack in copiedTracksAndKeyframes.Keys)
                        {
                            // Each copied internal track is mapped by its index within its parent
                            // to the internal track at the same index of the selected dimensional
                            // track; a missing index becomes 0.
                            int? index = (copiedTrack as MovementAnimationTrack).parentDimensionalTrack.GetIndexForInternalTrack(copiedTrack as MovementAnimationTrack);

                            MovementAnimationTrack target = (selectedTrack as DimensionalAnimationTrack).GetInternalTrackFromIndex(index.GetValueOrDefault());

                            PasteResult childPaste = AddKeyframesToTrack(target, copiedTracksAndKeyframes[copiedTrack]);

                            if (pasteResult == null)
                            {
                                pasteResult = childPaste;
                            }
                            else
                            {
                                pasteResult.MergeWithAnotherPasteResult(childPaste);
                            }

                        }
                    }
                }
            }
            else if (copiedTracksAndKeyframes.Count == 1)
            {
                // The dictionary has exactly one key here; the loop only reads it.
                BotAnimationTrack copiedTrack = null;
                foreach (BotAnimationTrack track in copiedTracksAndKeyframes.Keys)
                {
                    copiedTrack = track;
                    break;
                }

                foreach (BotAnimationTrack selectedTrack in selectedValidTracks)
                {
                    if (selectedTrack.animatable.GetType() == copiedTrack.animatable.GetType())
                    {
                        PasteResult childPaste = AddKeyframesToTrack(selectedTrack, copiedTracksAndKeyframes[copiedTrack]);

                        if (pasteResult == null)
                        {
                            pasteResult = childPaste;
                        }
                        else
                        {
                            pasteResult.MergeWithAnotherPasteResult(childPaste);
                        }
                    }
                }
            }

            // No selected track matched the copied type, so nothing was pasted and no undo entry
            // or selection change is made.
            if (pasteResult == null)
            {
                return;
            }
        }



        else
            foreach (BotAnimationTrack copiedTrack in copiedTracksAndKeyframes.Keys)
            {

                // Each copied track is pasted into the track of the selected clip that drives the
                // same animatable, and a new track is created when none exists.
                PasteResult childPaste = PasteIntoEquivilentOrCreate(copiedTrack, AnimationManager.Instance.selectedAnimationClip.animationTracks, copiedTracksAndKeyframes[copiedTrack]);

                if (pasteResult == null)
                {
                    pasteResult = childPaste;
                }
                else
                {
                    pasteResult.MergeWithAnotherPasteResult(childPaste);
                }
            }

        // Undo states are ordered: track additions first, then edits to existing keyframes, then
        // one state for all added keyframes together with their captured insertion neighbors.
        List<ICommandState> undoStates = new List<ICommandState>();

        foreach (BotAnimationTrack track in pasteResult.createdAnimationTracks)
        {
            undoStates.Add(new AnimationTrackAddedCommandState(track));
        }

        undoStates.AddRange(pasteResult.modifedCommandStates);

        // Created keyframes are regrouped by the track they now belong to, because a merged result
        // can span several tracks.
        Dictionary<BotAnimationTrack, List<BotKeyframe>> addedKeyframesByTrack = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();

        foreach (BotKeyframe keyframe in pasteResult.createdKeyframes)
        {
            if (!addedKeyframesByTrack.ContainsKey(keyframe.animationTrack))
            {
                addedKeyframesByTrack.Add(keyframe.animationTrack, new List<BotKeyframe>());
            }

            addedKeyframesByTrack[keyframe.animationTrack].Add(keyframe);
        }
        undoStates.Add(new KeyframesAddedCommandState(addedKeyframesByTrack, pasteResult.insertNeighbors));

        // Both newly added keyframes and the existing keyframes that were overwritten end up
        // selected after the paste.
        List<ISelectable> keyframesInSelection = new List<ISelectable>();
        foreach (BotKeyframe copied in pasteResult.createdKeyframes)
        {
            keyframesInSelection.Add(copied);
        }
        foreach (BotKeyframe copied in pasteResult.modifiedKeyframes)
        {
            keyframesInSelection.Add(copied);
        }
        StudioSelectionManager.Instance.KeyframeSelectionSet.SetSelection(keyframesInSelection);


        // All states go into one wrapper, so a single undo reverts the whole paste.
        StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(undoStates, "Keyframes pasted"));
    }

    /// <summary>
    /// Pastes into the track in trackSearch that drives the same animatable as targetTrack, and
    /// creates and adds a new track when none is found. For an internal movement track of a
    /// dimensional track, the new track is treated as dimensional, and the keyframes go into its
    /// internal track at the same index. The track passed to AddTrack, not the internal one, is
    /// reported in createdAnimationTracks for the undo state.
    /// </summary>
    PasteResult PasteIntoEquivilentOrCreate(BotAnimationTrack targetTrack, List<BotAnimationTrack> trackSearch, List<BotKeyframe> keyframesToPaste)
    {
        BotAnimationTrack foundTrack = FindEquivilentEffectorTrack(targetTrack, trackSearch);

        BotAnimationTrack createdTrack = null;
        if (foundTrack == null)
        {
            createdTrack = targetTrack.animatable.CreateNewTrack(AnimationManager.Instance.selectedAnimationClip);
            if (targetTrack is MovementAnimationTrack && (targetTrack as MovementAnimationTrack).parentDimensionalTrack != null)
            {
                // The whole dimensional track is added, not only the internal track that receives
                // the keyframes.
                AnimationManager.Instance.AddTrack(createdTrack);

                // A missing index defaults to 0 through GetValueOrDefault.
                int index = (targetTrack as MovementAnimationTrack).parentDimensionalTrack.GetIndexForInternalTrack(targetTrack as MovementAnimationTrack).GetValueOrDefault();

                foundTrack = (createdTrack as DimensionalAnimationTrack).GetInternalTrackFromIndex(index);
            }
            else
            {
                foundTrack = createdTrack;
                AnimationManager.Instance.AddTrack(foundTrack);
            }
        }

        PasteResult subPasteResult = AddKeyframesToTrack(foundTrack, keyframesToPaste);
        // The returned result reuses the sub-result's lists and adds the created track, if there
        // is one.
        return new PasteResult(createdTrack != null ? new List<BotAnimationTrack>() { createdTrack } : new List<BotAnimationTrack>(),
                subPasteResult.createdKeyframes, subPasteResult.modifiedKeyframes, subPasteResult.modifedCommandStates, subPasteResult.insertNeighbors);
    }

    /// <summary>
    /// Finds the track that drives the same animatable instance, compared by reference. For an
    /// internal movement track it looks for the track whose animatable is the parent dimensional
    /// track's animatable and returns that track's internal track at the same index. It returns
    /// null when no track matches.
    /// </summary>
    BotAnimationTrack FindEquivilentEffectorTrack(BotAnimationTrack targetTrack, List<BotAnimationTrack> tracksToSearch)
    {
        if (targetTrack is MovementAnimationTrack && (targetTrack as MovementAnimationTrack).parentDimensionalTrack != null)
        {
            DimensionalAnimationTrack parentDimensional = (targetTrack as MovementAnimationTrack).parentDimensionalTrack;

            int index = parentDimensional.GetIndexForInternalTrack(targetTrack as MovementAnimationTrack).GetValueOrDefault();

            foreach (BotAnimationTrack searchTrack in tracksToSearch)
            {
                if (searchTrack.animatable == parentDimensional.animatable)
                {
                    // The found track is cast to DimensionalAnimationTrack, and a missing index
                    // again defaults to 0.
                    return (searchTrack as DimensionalAnimationTrack).GetInternalTrackFromIndex(index);
                }
            }
            return null;
        }


        foreach (BotAnimationTrack searchTrack in tracksToSearch)
        {
            if (searchTrack.animatable == targetTrack.animatable)
            {
                return searchTrack;
            }
        }
        return null;
    }

    /// <summary>
    /// Shifts the keyframes so the earliest of all copied keyframes lands on the selected frame,
    /// adds them to track, and collects the undo state for that change.
    /// </summary>
    PasteResult AddKeyframesToTrack(BotAnimationTrack track, List<BotKeyframe> keyframes)
    {
        // Each edit state is built from an existing keyframe before AddKeyframes changes the
        // track, and it is recaptured after all rebalancing is done.
        List<KeyframeEditedCommandState> editedCommandStates = new List<KeyframeEditedCommandState>();

        // An empty group yields an empty result without touching the track or sending the pasted
        // event.
        if (keyframes.Count == 0)
        {
            return new PasteResult(new List<BotAnimationTrack>(), new List<BotKeyframe>(), new List<BotKeyframe>(), new List<KeyframeEditedCommandState>(), new List<KeyframeInsertionNeighbor>());
        }

        BotKeyframe firstKeyframe = keyframes[0];

        // The earliest frame is searched across all copied keyframes, not only this track's group,
        // so every track gets the same offset and the timing between tracks is kept. Example:
        // copies at frames 10 and 14 on one track and 12 on another, with selected frame 100, give
        // offset 90 and land at 100, 104 and 102.
        foreach (BotKeyframe keyframe in copiedKeyframes)
        {
            if (keyframe.Frame < firstKeyframe.Frame)
            {
                firstKeyframe = keyframe;
            }
        }


        int frameOffset = AnimationManager.Instance.SelectedFrame - firstKeyframe.Frame;

        List<BotKeyframe> valideKeyframesWithOffset = new List<BotKeyframe>();

        foreach (BotKeyframe keyframe in keyframes)
        {
            // Clones that would land past the clip's duration are dropped, while a clone landing
            // exactly on durationInFrames is kept. With duration 103 in the example above, the
            // clone at 104 is dropped.
            if (keyframe.Frame + frameOffset <= AnimationManager.Instance.selectedAnimationClip.durationInFrames)
            {
                // Clones are bound to the target track, so the copied keyframes themselves stay
                // unchanged.
                BotKeyframe newOffsetKeyframe = keyframe.CreateClone(track);
                newOffsetKeyframe.Frame += frameOffset;
                valideKeyframesWithOffset.Add(newOffsetKeyframe);
            }
        }

        List<BotKeyframe> keyframesToAdd = new List<BotKeyframe>();
        List<BotKeyframe> keyframesToEdit = new List<BotKeyframe>();


        List<KeyframeInsertionNeighbor> newInsertNeighbors = new List<KeyframeInsertionNeighbor>();
        List<BotKeyframe> commandsToTrack = new List<BotKeyframe>();

        foreach (BotKeyframe keyframe in valideKeyframesWithOffset)
        {
            // A free frame means a new keyframe. Its nearest movement keyframes before and after
            // are recorded as insertion neighbors, each at most once per call, because their auto
            // bezier is rebalanced below and they go into the keyframes-added undo state.
            if (track.GetKeyframeFromFrame(keyframe.Frame) == null)
            {
                BotKeyframe before = track.GetKeyframeBeforeFrame(keyframe.Frame);
                if (before != null && before is MovementKeyframe)
                {
                    if (!commandsToTrack.Contains(before))
                    {
                        KeyframeInsertionNeighbor insertionNeighbor = new KeyframeInsertionNeighbor(before as MovementKeyframe);

                        newInsertNeighbors.Add(insertionNeighbor);
                        commandsToTrack.Add(before);
                    }
                }
                BotKeyframe after = track.GetKeyframeAfterFrame(keyframe.Frame);
                if (after != null && after is MovementKeyframe)
                {
                    if (!commandsToTrack.Contains(after))
                    {
                        KeyframeInsertionNeighbor insertionNeighbor = new KeyframeInsertionNeighbor(after as MovementKeyframe);

                        newInsertNeighbors.Add(insertionNeighbor);
                        commandsToTrack.Add(after);
                    }
                }
                keyframesToAdd.Add(keyframe);
            }
            else
            {
                // An occupied frame means the existing keyframe is overwritten. That existing
                // keyframe, not the clone, goes into keyframesToEdit, and an edit state for the
                // clone's keyframe type is made from it.
                BotKeyframe relevantKeyframe = track.GetKeyframeFromFrame(keyframe.Frame);
                keyframesToEdit.Add(relevantKeyframe);
                if (keyframe is MovementKeyframe)
                {
                    editedCommandStates.Add(new MovementKeyframeEditedCommandState(relevantKeyframe as MovementKeyframe));
                }
                else if (keyframe is AudioKeyframe)
                {
                    editedCommandStates.Add(new AudioKeyframeEditedCommandState(relevantKeyframe as AudioKeyframe));
                }
                else if (keyframe is TriggerKeyframe)
                {
                    editedCommandStates.Add(new TriggerKeyframeEditedCommandState(relevantKeyframe as TriggerKeyframe));
                }
                else if (keyframe is OnOffKeyframe)
                {
                    editedCommandStates.Add(new OnOffKeyframeEditedCommandState(relevantKeyframe as OnOffKeyframe));
                }
            }
        }

        // supressRecacheAutoX is set on movement tracks only around AddKeyframes and is cleared
        // again before the rebalancing below.
        if (track is MovementAnimationTrack)
        {
            (track as MovementAnimationTrack).supressRecacheAutoX = true;
        }

        track.AddKeyframes(valideKeyframesWithOffset);

        if (track is MovementAnimationTrack)
        {
            (track as MovementAnimationTrack).supressRecacheAutoX = false;
        }

        // Auto beziers are rebalanced only after all keyframes are in place. This covers the added
        // clones, the overwritten keyframes and the neighbors, and each neighbor is captured only
        // after its own rebalance.
        foreach (BotKeyframe keyframe in keyframesToAdd)
        {
            if (keyframe is MovementKeyframe)
            {
                (keyframe as MovementKeyframe).ReballanceAutoBezier(false);
            }
        }
        foreach (BotKeyframe keyframe in keyframesToEdit)
        {
            if (keyframe is MovementKeyframe)
            {
                (keyframe as MovementKeyframe).ReballanceAutoBezier(false);
            }
        }
        foreach (KeyframeInsertionNeighbor neighbor in newInsertNeighbors)
        {
            neighbor.keyframe.ReballanceAutoBezier(false);
            neighbor.Capture();
        }

        foreach (KeyframeEditedCommandState edited in editedCommandStates)
        {
            edited.Recapture();
        }

        // The event is sent once per call, so a paste into several tracks sends it once for each
        // track.
        EventsManager.Instance.SendEvent(new UIEvent_KeyframesPasted());
        // Created tracks are left empty here; PasteIntoEquivilentOrCreate supplies them when it
        // creates a track.
        return new PasteResult(new List<BotAnimationTrack>(), keyframesToAdd, keyframesToEdit, editedCommandStates, newInsertNeighbors);
    }


    /// <summary>
    /// Collects what a paste added, overwrote and created, for building the undo entry and the new
    /// selection.
    /// </summary>
    private class PasteResult
    {
        public List<BotAnimationTrack> createdAnimationTracks = new List<BotAnimationTrack>();
        public List<BotKeyframe> createdKeyframes = new List<BotKeyframe>();
        public List<BotKeyframe> modifiedKeyframes = new List<BotKeyframe>();
        public List<KeyframeEditedCommandState> modifedCommandStates = new List<KeyframeEditedCommandState>();
        public List<KeyframeInsertionNeighbor> insertNeighbors = new List<KeyframeInsertionNeighbor>();

        /// <summary>
        /// The lists are adopted, not copied, so a result shares them with whoever built it and the
        /// field initializers are replaced.
        /// </summary>
        public PasteResult(List<BotAnimationTrack> createdAnimationTracks, List<BotKeyframe> createdKeyframes, List<BotKeyframe> modifiedKeyframes,
            List<KeyframeEditedCommandState> modifedCommandStates, List<KeyframeInsertionNeighbor> insertNeighbors)
        {
            this.createdAnimationTracks = createdAnimationTracks;
            this.createdKeyframes = createdKeyframes;
            this.modifiedKeyframes = modifiedKeyframes;
            this.modifedCommandStates = modifedCommandStates;
            this.insertNeighbors = insertNeighbors;
        }

        /// <summary>
        /// Appends the other result's entries to this result's lists in place and leaves the other
        /// result unchanged.
        /// </summary>
        public void MergeWithAnotherPasteResult(PasteResult other)
        {
            createdAnimationTracks.AddRange(other.createdAnimationTracks);
            createdKeyframes.AddRange(other.createdKeyframes);
            modifiedKeyframes.AddRange(other.modifiedKeyframes);
            modifedCommandStates.AddRange(other.modifedCommandStates);
            insertNeighbors.AddRange(other.insertNeighbors);
        }
    }


}
