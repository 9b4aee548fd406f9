/*
 * Moves all selected animation markers together as the pointer is dragged along the timeline, and
 * folds the whole drag into one undo step. HandleDragStart must run first: it snapshots an edit
 * state for each selected marker, starts an empty deletion state, and works out the range of
 * pointer frames that keeps every selected marker inside the clip. Each HandleDrag call shifts the
 * selection by the frame delta, deletes unselected markers that end up on the same frame in the
 * same track (or both on the clip itself), and restores them once no moved marker covers them,
 * keeping the deletion state in step. HandleDragEnd captures the final edit states and registers
 * them together with the deletions as one "Markers Edited" command.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class AnimationMarkersDragHandler : MonoBehaviour {

    [SerializeField] private TimeStampView timeStampView;

    /// <summary>
    /// Frame the selection was last moved to; each drag step moves markers by the difference
    /// between the new pointer frame and this one.
    /// </summary>
    private int lastDraggedFrame;
    /// <summary>
    /// Bounds on the pointer frame, fixed at drag start, that keep the earliest selected marker at
    /// or after 0 and the latest at or before the clip's duration.
    /// </summary>
    private int minimumTargetFrame;
    private int maximumTargetFrame;

    //keep track of overlapping markers when dragging
    Dictionary<AnimationMarker, BotAnimationTrack> obscuredMarkers = new Dictionary<AnimationMarker, BotAnimationTrack>();
    /// <summary>
    /// Clip-level markers (no parent track) currently deleted because a moved marker sits on their
    /// frame; track markers are kept in obscuredMarkers with the track they were removed from.
    /// </summary>
    List<AnimationMarker> obscuredClipMarkers = new List<AnimationMarker>();


    //used to make dragged markers into a single delete/create command for undo/redo
    AnimationMarkersDeletedCommandState finalDeletedCommandState;

    //used to make dragged markers into single edit commands for undo/redo
    List<AnimationMarkerEditedCommandState> finalEditedCommandStates;

    public void HandleDragStart(Vector2 mousePositionInContainer, int startFrame) {
        // New collections for each drag, so markers hidden during an earlier drag are not restored
        // or recorded again.
        obscuredMarkers = new Dictionary<AnimationMarker, BotAnimationTrack>();
        obscuredClipMarkers = new List<AnimationMarker>();
        
        // Starts empty and grows or shrinks as markers are covered or uncovered, so at drag end it
        // holds just the markers still covered; it is tied to the clip selected when the drag
        // starts.
        finalDeletedCommandState = new AnimationMarkersDeletedCommandState(
            new Dictionary<BotAnimationTrack, List<AnimationMarker>>(),
            new List<AnimationMarker>(),
            AnimationManager.Instance.selectedAnimationClip);

        List<AnimationMarker> markersToDrag = new List<AnimationMarker>();
        foreach(var selectable  in StudioSelectionManager.Instance.AnimationMarkerSelectionSet.currentSelection) {
            markersToDrag.Add(selectable as AnimationMarker);
        }

        //capture commands for all markers that have been dragged
        finalEditedCommandStates = new List<AnimationMarkerEditedCommandState>();
        foreach(var marker in markersToDrag) {
            // Markers without a parent track belong to the clip itself, so their edit state also
            // needs the selected clip.
            if(marker.parentTrack == null) {
                finalEditedCommandStates.Add(new AnimationMarkerEditedCommandState(marker,AnimationManager.Instance.selectedAnimationClip));
            } else {
                finalEditedCommandStates.Add(new AnimationMarkerEditedCommandState(marker));
            }
        }

        lastDraggedFrame = startFrame;


        int clickFrame = startFrame;

        int maxClipFrame = AnimationManager.Instance.selectedAnimationClip.durationInFrames;

        int? minMarkerFrame = null;
        int? maxMarkerFrame = null;
        foreach(var marker in markersToDrag) {
            if (minMarkerFrame == null || marker.frame < minMarkerFrame)
                minMarkerFrame = marker.frame;
            if (maxMarkerFrame == null || marker.frame > maxMarkerFrame)
                maxMarkerFrame = marker.frame;
        }

        // Example: click at frame 50, earliest selected marker at 10, latest at 80, clip 100
        // frames long: minimum 50 - 10 = 40 and maximum 50 + 100 - 80 = 70, so pointer frame 40
        // puts the earliest marker on 0 and 70 puts the latest on 100. With nothing selected the
        // range is the click frame to click frame plus duration.
        minimumTargetFrame = clickFrame - (minMarkerFrame ?? 0);
        maximumTargetFrame = clickFrame + maxClipFrame - (maxMarkerFrame ?? 0);
    }

    public void HandleDrag(Vector2 mousePositionInContainer) {
        List<AnimationMarker> selectedMarkers = new List<AnimationMarker>();
        foreach(var selectable in StudioSelectionManager.Instance.AnimationMarkerSelectionSet.currentSelection) {
            selectedMarkers.Add(selectable as AnimationMarker);
        }

        List<AnimationMarker> unselectedMarkers = new List<AnimationMarker>();
        foreach(var selectable in StudioSelectionManager.Instance.AnimationMarkerSelectionSet.GetUnselectedSelectables()) {
            unselectedMarkers.Add(selectable as AnimationMarker);
        }

        // Frame under the pointer's x position in the container, as reported by the TimeStampView.
        int targetFrame = timeStampView.GetFrameFromRectTransformPosition(mousePositionInContainer.x);

        //+- max containment to make sure each selected marker is within the clip
        targetFrame = Mathf.Clamp(targetFrame, minimumTargetFrame, maximumTargetFrame);

        // Nothing changes until the pointer crosses into a different frame.
        if (targetFrame != lastDraggedFrame) {
            int increment = targetFrame - lastDraggedFrame;
            int duration = AnimationManager.Instance.selectedAnimationClip.durationInFrames;
            foreach(var selectedMarker in selectedMarkers) {
                var nextFrame = selectedMarker.frame + increment;
                // Second guard: if any marker would leave 0..duration the whole step is abandoned
                // and lastDraggedFrame is left unchanged, so the markers keep their spacing and
                // the next event retries from the same base.
                if (nextFrame < 0 || nextFrame > duration) {
                    //unable to incrimenet properly, we're at the edge and can't
                    //go any further without breaking the delta
                    return;
                }
            }

            // Updated only after every marker has passed the range check, so increment stays
            // consistent with the markers' actual frames.
            lastDraggedFrame = targetFrame;

            foreach(var marker in selectedMarkers) {
                marker.frame += increment;
            }

            // Moved markers grouped by owning track; clip-level markers go to a separate list,
            // since tracks and the clip restore, delete and report markers separately.
            Dictionary<BotAnimationTrack, List<AnimationMarker>> selectedForTrack = new Dictionary<BotAnimationTrack, List<AnimationMarker>>();
            List<AnimationMarker> selectedForClip = new List<AnimationMarker>();

            //find all selected track markers
            foreach(var marker in selectedMarkers) {
                if(marker.parentTrack == null) {
                    selectedForClip.Add(marker);
                } else {
                    if (!selectedForTrack.ContainsKey(marker.parentTrack)) {
                        selectedForTrack.Add(marker.parentTrack, new List<AnimationMarker>());
                    }
                    selectedForTrack[marker.parentTrack].Add(marker);
                }
            }

            //find markers that are "unoverlapped"
            //restore our previous list of obscured markers if the new spot no longer overlaps
            Dictionary<BotAnimationTrack, List<AnimationMarker>> unobscuredMarkers = new Dictionary<BotAnimationTrack, List<AnimationMarker>>();
            List<AnimationMarker> unobscuredClipMarkers = new List<AnimationMarker>();

            // A hidden track marker stays hidden while any moved marker in the same track is on
            // its frame; otherwise it is queued for restoring.
            foreach(var obscuredMarkerPair in obscuredMarkers) {
                //check if still overlaps
                bool stillOverlaps = false;
                foreach(var selectedMarker in selectedForTrack[obscuredMarkerPair.Value]) {
                    if(selectedMarker.frame == obscuredMarkerPair.Key.frame) {
                        stillOverlaps = true;
                        break;
                    }
                }
                if(!stillOverlaps) {
                    if(!unobscuredMarkers.ContainsKey(obscuredMarkerPair.Value)) {
                        unobscuredMarkers.Add(obscuredMarkerPair.Value, new List<AnimationMarker>());
                    }
                    if(!unobscuredMarkers[obscuredMarkerPair.Value].Contains(obscuredMarkerPair.Key))
                        unobscuredMarkers[obscuredMarkerPair.Value].Add(obscuredMarkerPair.Key);
                }
            }

            // Same check for hidden clip-level markers against the moved clip-level markers.
            foreach(var obscuredMarker in obscuredClipMarkers) {
                //check if still overlaps
                bool stillOverlaps = false;
                foreach(var selectedMarker in selectedForClip) {
                    if(obscuredMarker.frame == selectedMarker.frame) {
                        stillOverlaps = true;
                        break;
                    }
                }
                if(!stillOverlaps) {
                    if(!unobscuredClipMarkers.Contains(obscuredMarker))
                        unobscuredClipMarkers.Add(obscuredMarker);
                }
            }

            //restore unobscured markers
            if (unobscuredMarkers.Count > 0) {
                // Each uncovered marker stops being tracked as hidden, goes back into its track,
                // and is dropped from the pending deletion state so undo will not record it as
                // deleted.
                foreach(var trackPair in unobscuredMarkers) {
                    foreach(var markerToRemove in trackPair.Value) {
                        obscuredMarkers.Remove(markerToRemove);
                    }
                    trackPair.Key.RestoreMarkers(trackPair.Value);
                    //restoring markers to track, update our deleted state command to reflect
                    if(finalDeletedCommandState.tracksToMarkers.ContainsKey(trackPair.Key)) {
                        foreach(var marker in trackPair.Value) {
                            if(finalDeletedCommandState.tracksToMarkers[trackPair.Key].Contains(marker))
                                finalDeletedCommandState.tracksToMarkers[trackPair.Key].Remove(marker);
                        }
                    }
                }
            }

            if(unobscuredClipMarkers.Count > 0) {
                // Uncovered clip markers leave both the hidden list and the deletion state before
                // being put back on the selected clip.
                foreach(var marker in unobscuredClipMarkers) {
                    obscuredClipMarkers.Remove(marker);
                    finalDeletedCommandState.clipMarkers.Remove(marker);
                }
                AnimationManager.Instance.selectedAnimationClip.RestoreMarkers(unobscuredClipMarkers);
            }

            //compare unselected to selected and find any matches - these will be tracked as obscured
            List<AnimationMarker> nextObscuredRaw = new List<AnimationMarker>();
            // A marker becomes covered when it shares both frame and parent track with a moved
            // marker; two clip-level markers match because both tracks are null.
            foreach(var unselectedMarker in unselectedMarkers) {
                foreach(var selectedMarker in selectedMarkers) {
                    var unselectedTrack = unselectedMarker.parentTrack;
                    var selectedTrack = selectedMarker.parentTrack;
                    if(unselectedMarker.frame == selectedMarker.frame && unselectedTrack == selectedTrack) {
                        nextObscuredRaw.Add(unselectedMarker);
                        break;
                    }
                }
            }

            if(nextObscuredRaw.Count > 0) {
                foreach(var nextObscuredMarker in nextObscuredRaw) {
                    if(nextObscuredMarker.parentTrack == null) {
                        // Already-hidden markers are skipped so each is deleted from its owner
                        // once.
                        if(!obscuredClipMarkers.Contains(nextObscuredMarker)) {
                            obscuredClipMarkers.Add(nextObscuredMarker);
                            AnimationManager.Instance.selectedAnimationClip.DeleteMarkers(new List<AnimationMarker> { nextObscuredMarker });
                        }
                    } else {
                        if (obscuredMarkers.ContainsKey(nextObscuredMarker))
                            continue; //already in the markers
                        obscuredMarkers.Add(nextObscuredMarker, nextObscuredMarker.parentTrack);
                        nextObscuredMarker.parentTrack.DeleteMarkers(new List<AnimationMarker> { nextObscuredMarker });
                    }                    
                }

                // Records the covered markers in the deletion state, grouped by track, so the
                // final command can undo their removal.
                foreach(var obscuredMarker in nextObscuredRaw) {
                    if(obscuredMarker.parentTrack == null) {
                        finalDeletedCommandState.clipMarkers.Add(obscuredMarker);
                    } else {
                        if(!finalDeletedCommandState.tracksToMarkers.ContainsKey(obscuredMarker.parentTrack)) {
                            finalDeletedCommandState.tracksToMarkers.Add(obscuredMarker.parentTrack, new List<AnimationMarker>());
                        }
                        finalDeletedCommandState.tracksToMarkers[obscuredMarker.parentTrack].Add(obscuredMarker);
                    }
                }
            }

            // One change event per track that had moved markers.
            foreach(var trackPair in selectedForTrack) {
                EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersChanged(trackPair.Key, 
                    trackPair.Value
                ));
            }
            // Clip-level markers are re-sorted after their frames change, then reported with a
            // null track.
            if(selectedForClip.Count > 0) {
                //track has changed -- sort it
                AnimationManager.Instance.selectedAnimationClip.SortMarkers();
                EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersChanged(null,
                   selectedForClip
                ));
            }
        }
    }

    public void HandleDragEnd() {
        // Relies on HandleDragStart having created these states; Capture is called now so each
        // state records the markers' final frames.
        foreach(var capture in finalEditedCommandStates) {
            capture.Capture();
        }

        List<ICommandState> finalStatesList = new List<ICommandState>();
        finalStatesList.AddRange(finalEditedCommandStates);
        // The deletion state is added even when empty; all states go into a single undo entry.
        finalStatesList.Add(finalDeletedCommandState);

        StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(finalStatesList, "Markers Edited"));
    }
}
