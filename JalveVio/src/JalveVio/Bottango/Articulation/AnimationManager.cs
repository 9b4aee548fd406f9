using System;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Handles script side animation management. A singleton called within DataManagement.
    /// </summary>
    public class AnimationManager : MonoBehaviour, IEventResponder
    {
        /// <summary>
        /// A singleton pattern reference to this instance.
        /// </summary>
        private static AnimationManager _instance;

        /// <summary>
        /// The one and only instance of the <c>AnimationManager</c> in this scene
        /// If no instance is currently cached, this will locate and return one from the scene.
        /// </summary>
        public static AnimationManager Instance
        {
            // Looks the instance up in the scene only when none is cached; this returns null if
            // the scene has no AnimationManager.
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<AnimationManager>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// All <c>BotAnimationClip</c>s
        /// </summary>
        public List<BotAnimationClip> animationClips;

        /// <summary>
        /// The <c>BotAnimationClip</c> in animationClips which is selected for export, editing and playback.
        /// <remarks><c>AssetDropdownAnimation.SelectByIndex()) and this.SelectAnimation()</c> are the expected entry points for setting this value. DO NOT SET DIRECTLY on this object.</remarks>
        /// </summary>
        public BotAnimationClip selectedAnimationClip;

        /// <summary>
        /// The <see cref="AnimationPlayer"/> that is responsible for this clip, which defines and records frames played, etc.
        /// </summary>
        public AnimationPlayer animationPlayer = new AnimationPlayer();

        /// <summary>
        /// The tracks in the current selected <c>BotAnimationClip</c> that are currently flagged as "Solo" and will be the only tracks to update during scrubing/playback.
        /// </summary>
        public SoloTracks soloTracks = new SoloTracks();

        /// <summary>
        /// The slecated frame for the current <c>BotAnimationClip</c>. Equal to AnimationPlayer.selectedFrame.
        /// </summary>
        public int SelectedFrame
        {
            get { return animationPlayer.selectedFrame; }
        }

        /// <summary>
        /// Part of the copy-paste glue between the stand-alone version of Bottango
        /// and the version of Bottango live in web pages. This class handles the
        /// emitting and receiving of "single frame" copy and paste operations.
        /// </summary>
        public AnimationCopyPaste copyPaste = new AnimationCopyPaste();

        /// <summary>
        /// Clear sends the clip-added and clip-selected events before this manager registers, so it
        /// never receives its own startup events.
        /// </summary>
        private void Start()
        {
            //add one blank animation at the start
            Clear();
            EventsManager.Instance.RegisterResponder(this);

            animationPlayer.Init();
        }

        private void LateUpdate()
        {
            animationPlayer.LateUpdate();//do LateUpdate validation that is locked to once per frame
        }

        private void OnDestroy()
        {
            // EventsManager can be destroyed first during teardown, so deregistering is skipped
            // when it is gone.
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        /// <summary>
        /// Adding always selects the new clip, which clears solo tracks and jogs or sets the
        /// playtime.
        /// </summary>
        public void AddAnimationClip(BotAnimationClip clip)
        {
            animationClips.Add(clip);
            EventsManager.Instance.SendEvent(new UIEvent_BotAnimationClipAdded(clip));
            SelectAnimationClip(clip);
        }

        /// <summary>
        /// desiredIndex counts positions after the removal: moving A to 2 in [A, B, C] gives [B, C,
        /// A]. Valid indexes run from 0 to Count - 1, and a larger one throws after the clip is
        /// already removed. A clip not in the list is simply inserted.
        /// </summary>
        public void SetAnimationClipIndex(BotAnimationClip clip, int desiredIndex)
        {
            animationClips.Remove(clip);
            animationClips.Insert(desiredIndex, clip);
        }

        /// <summary>
        /// Deletes a passed in <c>BotAnimationClip</c>, removing it from the collection of <c>animationClips</c>
        /// <para>
        /// Once a animation is deleted, if list of clips is 0
        /// In this case, this method create a new <c>BotAnimationClip</c> calling 'AddAnimationClip()' and returns it,
        /// A <c>UIEvent_BotAnimationClipAdded</c> is send during AddAnimationClip()
        /// Otherwise this returns null
        /// </para>
        /// </summary>
        /// <param name="clip">The clip to delete.</param>
        /// <returns>A <c>BotAnimationClip</c> that was created and added if the desired deletion of <paramref name="clip"/> left the list of animationClips empty. Otherwise this returns null.</returns>
        public BotAnimationClip DeleteAnimationClip(BotAnimationClip clip)
        {
            // The removed event is sent before any replacement clip is added, so listeners see the
            // removal first.
            animationClips.Remove(clip);
            EventsManager.Instance.SendEvent(new UIEvent_BotAnimationClipRemoved(clip));
            BotAnimationClip newClipCreated = null;
            if (animationClips.Count == 0)
            {
                newClipCreated = new BotAnimationClip(30, 300, "Default Animation");
                // AddAnimationClip already selects the new clip, so the call below returns early
                // for it.
                AddAnimationClip(newClipCreated);
            }
            // Selection always moves to the first clip, even when a clip other than the deleted
            // one was selected.
            SelectAnimationClip(animationClips[0]);
            return newClipCreated;
        }

        /// <summary>
        /// Deletes a passed in <c>BotAnimationClip</c> during and undo of command.
        /// </summary>
        /// <param name="clip">The clip to delete.</param>
        /// <param name="restoredReplacement">The restored copy of the clip that was previously deleted. Must be deleted BEFORE restored as <c>BotAnimationClip</c> cannot contain multiple of the same tracks.</param>
        public void DeleteAnimationClip(BotAnimationClip clip, BotAnimationClip restoredReplacement)
        {
            // Removal must come before the add, because a clip cannot hold the same tracks twice.
            // The following select returns early, as AddAnimationClip already selected the
            // replacement.
            animationClips.Remove(clip);
            EventsManager.Instance.SendEvent(new UIEvent_BotAnimationClipRemoved(clip));
            AddAnimationClip(restoredReplacement);
            SelectAnimationClip(restoredReplacement);
        }

        /// <summary>
        /// Sets a new value for the <c>selectedAnimationClip</c>.
        /// </summary>
        /// <param name="clip">The newly selected <c>BotAnimationClip</c>, which must be in the <c>animationClips</c> collection.</param>
        /// <param name="withStartTime">If not null, the value in seconds of the playtime to leave the animationPlayer(<see cref="AnimationPlayer"/>) at.</param>
        public void SelectAnimationClip(BotAnimationClip clip, float? withStartTime = null, bool playOnComplete = false)
        {
            // Reselecting the current clip sends no event and keeps solo tracks and playtime as
            // they are.
            if (selectedAnimationClip == clip)
            {
                return;
            }

            BotAnimationClip motionClipOld = selectedAnimationClip;
            selectedAnimationClip = clip;
            // Solo tracks belong to the previous clip's tracks, so they are dropped on every
            // change.
            soloTracks.Clear();//clear out any "Solo" tracking history
            EventsManager.Instance.SendEvent(new UIEvent_BotAnimationClipSelected(selectedAnimationClip, motionClipOld));

            // With a start time, the playtime is requested through an event. Without one, the
            // player jogs the new clip to its current playtime.
            if (withStartTime != null)
            {
                if(playOnComplete)
                {
                    // isAPICalled is set only on the play-on-complete path.
                    UIEvent_AttemptSetPlaytime attemptEvent = new UIEvent_AttemptSetPlaytime((float)withStartTime, true);
                    attemptEvent.playOnComplete = true;
                    attemptEvent.isAPICalled = true;
                    EventsManager.Instance.SendEvent(attemptEvent);
                }
                else
                {
                    EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime((float)withStartTime, true));
                }
            }
            else
            {
                if (playOnComplete)
                {
                    // Playback starts in the callback whatever value completed carries.
                    animationPlayer.JogToCurrentPlaytime(false, true, (bool completed) =>
                    {
                        animationPlayer.StartPlay();
                    });
                }
                else
                {
                    animationPlayer.JogToCurrentPlaytime(false, true);
                }
            }
        }


        /// <summary>
        /// Add <c>BotAnimationTrack</c> for the selected <c>BotAnimationClip</c>.
        /// This function does nothing if animationTrack already exists in selected <c>BotAnimationClip.animationTracks</c>.
        /// </summary>
        public void AddTrack(BotAnimationTrack animationTrack)
        {
            // AddTrack returns false for a track already in the clip; then no solo, event,
            // selection or jog follows.
            if (selectedAnimationClip.AddTrack(animationTrack))
            {
                Instance.soloTracks.AddSoloTracks(new List<BotAnimationTrack> { animationTrack });
                EventsManager.Instance.SendEvent(new UIEvent_AnimationTrackCreated(animationTrack));
                StudioSelectionManager.Instance.AnimationTrackSelectionSet.AddToSelection(animationTrack);

                //adding new tracks can affect the scene
                if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
                {
                    // Outside Animate mode the scene is left as it is.
                    animationPlayer.JogToCurrentPlaytime(false, true);
                }
            }
        }

        /// <summary>
        /// Remove <c>BotAnimationTrack</c> from the selected <c>BotAnimationClip</c>
        /// </summary>
        public void RemoveTracks(List<BotAnimationTrack> animationTracksToDelete)
        {
            // The clip loses the tracks first, then selection, solo state and listeners drop them,
            // and the final jog shows the scene without them.
            selectedAnimationClip.RemoveTracks(animationTracksToDelete);
            // List<T> is invariant, so the tracks are copied into a list of ISelectable.
            List<ISelectable> tracksAsBaseTypes = new List<ISelectable>();
            foreach (BotAnimationTrack animationTrack in animationTracksToDelete)
            {
                tracksAsBaseTypes.Add(animationTrack);
            }
            StudioSelectionManager.Instance.AnimationTrackSelectionSet.DeregisterSelectables(tracksAsBaseTypes);
            EventsManager.Instance.SendEvent(new UIEvent_AnimationTracksRemoved(animationTracksToDelete));
            soloTracks.RemoveSoloTracks(animationTracksToDelete);//cull from solo
            animationPlayer.JogToCurrentPlaytime(false, true);
        }

        /// <summary>
        /// Set or create a new keyframe with edited values, during edit playback
        /// </summary>
        public void HandleKeyframableJog(IAnimatableDriverTarget driverTarget)
        {
            // The first track whose animatable is the driver's animatable or one of its siblings
            // wins, so an edit to a sibling keys that existing track.
            BotAnimationTrack trackForEvent = null;
            for (int i = 0; i < selectedAnimationClip.animationTracks.Count; i++)
            {
                if (selectedAnimationClip.animationTracks[i].animatable != null)
                {
                    if (selectedAnimationClip.animationTracks[i].animatable == driverTarget.GetAnimatableDriver().GetAnimatable() ||
                    (selectedAnimationClip.animationTracks[i].animatable.GetAnimatableDriver().GetAllSiblingAnimatables().Contains(driverTarget.GetAnimatableDriver().GetAnimatable())))//is an edit to an existing track
                    {
                        trackForEvent = selectedAnimationClip.animationTracks[i];
                        break;
                    }
                }
            }

            //--Create new Animation Track OR edit existing track from jog playback--
            bool isNewTrackCreated = trackForEvent == null;
            if (trackForEvent == null)//this track for the driver (or any of it siblings) doesnt currently exists, make a new frame
            {
                trackForEvent = driverTarget.GetAnimatableDriver().GetAnimatable().CreateNewTrack(selectedAnimationClip);
                AddTrack(trackForEvent);
                // A new track is registered as its own undo state, and no keyframe undo state is
                // added for it below.
                StudioUndo.Instance.RegisterCommandState(new AnimationTrackAddedCommandState(trackForEvent));
            }
            //--Create or set Frame--
            List<BotAnimationTrack.KeyframeInsertResult> neighborsResults = trackForEvent.SetKeyframeOrGetAnInsert(driverTarget, animationPlayer.selectedFrame);
            // An empty result registers nothing on the undo stack.
            if (neighborsResults.Count > 0 && !isNewTrackCreated)
            {
                //convert the insert result to pass up to the undo stack
                Dictionary<BotAnimationTrack, List<BotKeyframe>> insertedFrames = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
                List<KeyframeInsertionNeighbor> neighbors = new List<KeyframeInsertionNeighbor>();
                foreach (BotAnimationTrack.KeyframeInsertResult result in neighborsResults)
                {
                    if (result.prevNeighbor != null)
                    {
                        neighbors.Add(result.prevNeighbor);
                    }
                    if (result.nextNeighbor != null)
                    {
                        neighbors.Add(result.nextNeighbor);
                    }

                    if (!insertedFrames.ContainsKey(result.insertedFrame.animationTrack))
                    {
                        insertedFrames.Add(result.insertedFrame.animationTrack, new List<BotKeyframe>());
                    }
                    insertedFrames[result.insertedFrame.animationTrack].Add(result.insertedFrame);
                }
                StudioUndo.Instance.RegisterCommandState(new KeyframesAddedCommandState(insertedFrames, neighbors));
            }
        }


        public void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_AnimationKeyframesAddedToTrack)
            {
                animationPlayer.JogToCurrentPlaytime(false, true);
            }
            else if (baseEvent is UIEvent_UndoStackChanged)
            {
                UIEvent_UndoStackChanged stackEvent = baseEvent as UIEvent_UndoStackChanged;
                // Jogging happens for any change except Undo of a state that is or contains a
                // keyframe edit.
                if (StudioUndo.CommandStateIsOrContainsType<KeyframeEditedCommandState>(stackEvent.commandState) &&
                    stackEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Revert)
                {
                    animationPlayer.JogToCurrentPlaytime(false, true);
                }
            }
            else if(baseEvent is UIEvent_MediaPathChanged)
            {
                UIEvent_MediaPathChanged pathEvent = (UIEvent_MediaPathChanged)baseEvent;
                // Only audio paths matter here. Audio keyframes are re-measured in every clip, not
                // only the selected one, for tracks driven by the effector of the new path.
                if (pathEvent.mediaProvider is AudioManager)
                {
                    BotAudioEffector effector = (pathEvent.mediaProvider as AudioManager).GetAudioEffectorForPath(pathEvent.newPath);
                    if (effector != null)
                    {
                        foreach (BotAnimationClip clip in animationClips)
                        {
                            foreach (BotAnimationTrack animationTrack in clip.animationTracks)
                            {
                                if (animationTrack.animatable != null && animationTrack is AudioAnimationTrack && animationTrack.animatable == effector)
                                {
                                    foreach (BotKeyframe key in (animationTrack as AudioAnimationTrack).keyframes)
                                    {
                                        (key as AudioKeyframe).UpdateLength();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (baseEvent is UIEvent_KeyframeEligableJogBegan)//an animatable target has started at least 1 active edit jog fromm the last LateUpdate and wants to make a keyframe edit
            {
                UIEvent_KeyframeEligableJogBegan jogBeganEvent = baseEvent as UIEvent_KeyframeEligableJogBegan;
                // Each target gets its own track lookup and keyframe, in the order the event lists
                // them.
                foreach (IAnimatableDriverTarget driverTarget in jogBeganEvent.targets)
                {
                    HandleKeyframableJog(driverTarget);
                }
            }
            else if (baseEvent is UIEvent_AnimationKeyframesRemovedFromTrack)
            {
                animationPlayer.JogToCurrentPlaytime(false, true);
            }
        }

        public void Clear()
        {
            // The list is replaced rather than emptied, so no removed events are sent for the old
            // clips.
            animationClips = new List<BotAnimationClip>();
            BotAnimationClip newClipCreated = new BotAnimationClip(30, 300, "Default Animation");
            AddAnimationClip(newClipCreated);
            selectedAnimationClip = newClipCreated;
            animationPlayer.StopPlay();
            animationPlayer.Clear();
            // A fresh instance drops any single-frame copy held before the clear.
            copyPaste = new AnimationCopyPaste();
        }
    }
}
