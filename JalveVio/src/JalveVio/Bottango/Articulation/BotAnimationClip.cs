/*
 * Holds one animation clip: frame rate, length in frames, one track per animatable and a list of
 * markers. Playback and curve export go through GetValidTracks, which leaves out tracks with no
 * animatable and tracks whose animatable sits under another track's animatable driver, so two
 * tracks never drive the same thing. GetTargetsForPlaytime asks each valid track for its target at
 * a time. Duplicate clones tracks and markers into a new clip. Adding, restoring and deleting
 * markers send UI events, and deleting also removes the markers from the marker selection set.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine.UI;

namespace JalveVio.Bottango.Articulation
{
    public class BotAnimationClip
    {
        public int FPS;
        public int durationInFrames;
        public string name;

        public bool loop;

        public float DurationInSeconds
        {
            // Float division: 300 frames at 30 FPS gives 10 s. With FPS 0 the result is Infinity,
            // or NaN when durationInFrames is also 0.
            get { return (float)durationInFrames / (float)FPS; }
        }

        public List<BotAnimationTrack> animationTracks = new List<BotAnimationTrack>();
        public List<AnimationMarker> markers = new List<AnimationMarker>();

        public BotAnimationClip()
        {
            animationTracks = new List<BotAnimationTrack>();
            markers = new List<AnimationMarker>();
        }

        public BotAnimationClip(int FPS, int durationInFrames, string name)
        {
            this.FPS = FPS;
            this.durationInFrames = durationInFrames;
            this.name = name;
            animationTracks = new List<BotAnimationTrack>();
            markers = new List<AnimationMarker>();
        }

        public BotAnimationClip Duplicate()
        {
            // The copy gets the name with " copy" appended. A cloned track is dropped from the
            // copy if AddTrack rejects it.
            BotAnimationClip duplicated = new BotAnimationClip(FPS, durationInFrames, name + " copy");
            
            foreach(BotAnimationTrack track in animationTracks)
            {
                duplicated.AddTrack(track.CreateClone(duplicated));
            }

            foreach(AnimationMarker marker in markers)
            {
                // Markers are cloned, so the two clips do not share marker objects.
                duplicated.markers.Add(marker.Clone());
            }

            return duplicated;
        }

        /// <summary>
        /// Add a track of keyframes to this animation's animation tracks.
        /// Validates the track before adding.
        /// </summary>
        public bool AddTrack(BotAnimationTrack track)
        {
            //can't add a track for a missing animatable 
            if(track.animatable == null)
            {
                return false;
            }

            //can't have multiple total tracks for a given animatable
            foreach (BotAnimationTrack currentTrack in animationTracks)
            {
                // Tracks are compared by animatable reference; a second track for the same
                // animatable is refused with false and the list is unchanged.
                if (currentTrack.animatable == track.animatable)
                {
                    return false;
                }
            }

            animationTracks.Add(track);
            return true;
        }

        /// <summary>
        /// Tracks that are not in this clip are ignored.
        /// </summary>
        public void RemoveTracks(List<BotAnimationTrack> tracks)
        {
            foreach(BotAnimationTrack track in tracks)
            {
                if(animationTracks.Contains(track))
                {
                    animationTracks.Remove(track);
                }
            }
        }

        /// <summary>
        /// Each track is removed and then reinserted at its desired index, clamped to the list's
        /// new Count. Example: [A, B, C] with {A: 5} removes A to give [B, C], clamps 5 to 2 and
        /// yields [B, C, A]. Moves apply in dictionary key order, so later moves can shift earlier
        /// ones. Indexes must be non-negative; only the upper bound is clamped.
        /// </summary>
        public void ChangeTrackIndexes(Dictionary<BotAnimationTrack, int> tracksToDesiredIndex)
        {
            foreach (BotAnimationTrack track in tracksToDesiredIndex.Keys)
            {
                if(animationTracks.Contains(track))
                {
                    animationTracks.Remove(track);

                    int desiredIndex = tracksToDesiredIndex[track];
                    if(desiredIndex > animationTracks.Count)
                    {
                        desiredIndex = animationTracks.Count;
                    }
                    animationTracks.Insert(desiredIndex, track);
                }
            }
        }

        public BotAnimationTrack GetAnimationTrackForAnimatable(IAnimatable animatable)
        {
            if (animatable == null)
            {
                return null;
            }

            foreach (BotAnimationTrack track in animationTracks)
            {
                if (track.animatable != null && track.animatable == animatable)
                {
                    return track;
                }
            }

            return null;
        }

        /// <summary>
        /// Tracks that return null (for example a muted audio track) contribute no target.
        /// </summary>
        public List<IAnimatableDriverTarget> GetTargetsForPlaytime(float playTime)
        {
            List<IAnimatableDriverTarget> currentTargets = new List<IAnimatableDriverTarget>();

            foreach (BotAnimationTrack track in GetValidTracks())
            {
                IAnimatableDriverTarget target = track.GetDriverTarget(playTime);
                if (target != null)
                {
                    currentTargets.Add(target);
                }
            }

            return currentTargets;
        }

        public List<BotAnimationTrack> GetValidTracks()
        {
            List<BotAnimationTrack> validTracks = new List<BotAnimationTrack>();
            // The invalid set is computed once and then used to filter the tracks in their stored
            // order.
            var invalid = GetInvalidAnimationTracks();

            foreach (var track in animationTracks)
            {
                if (!invalid.Contains(track))
                {
                    validTracks.Add(track);
                }
            }

            return validTracks;
        }

        public List<BotAnimationTrack> GetInvalidAnimationTracks()
        {
            List<BotAnimationTrack> invalidTracks = new List<BotAnimationTrack>();
            // Invalid tracks are the obscured ones plus those with a null animatable, each listed
            // once.
            invalidTracks.AddRange(GetObscuredAnimationTracks());

            //loop through all the tracks and check if their animatable is null
            foreach (var track in animationTracks)
            {
                if (track.animatable == null && !invalidTracks.Contains(track))
                {
                    invalidTracks.Add(track);
                }
            }

            return invalidTracks;
        }

        public List<BotAnimationTrack> GetObscuredAnimationTracks()
        {
            /* NOTE:
            * An animation track will move either: the "animatable" target directly; or its "animatableDriver" target,
            * which is a combination of the subAnimatables specified in the BotAnimationDriver.
            * For example, if the AnimationDriver targets two MotorControllers like a FourBarLat,  those motors become subAnimatables of the driver.
            * 
            * If there is an animation track that both:
            * - targets the FourBarLat driver, AND
            * - targets one of the motors
            * Then those animations will conflict.
            */

            List<BotAnimationTrack> obscuredTracks = new List<BotAnimationTrack>();

            foreach (BotAnimationTrack track in animationTracks)
            {
                //if both the animatable and animatableDriver is setup
                if (track.animatable != null)
                {
                    // For each track with an animatable, another track is obscured when its
                    // animatable is among this driver's sub-animatables but is not one of its
                    // siblings. The outer track stays valid; only the contained track is marked.
                    // Example: tracks on a FourBarLat driver and on one of its motors leave only
                    // the motor's track obscured.
                    List<IAnimatable> allMyChildAnimatables = track.animatable.GetAnimatableDriver().GetAllSubAnimatables(true);
                    List<IAnimatable> mySiblingAnimatables = track.animatable.GetAnimatableDriver().GetAllSiblingAnimatables();

                    foreach (BotAnimationTrack otherTrack in animationTracks)
                    {
                        //if both the animatable and animatableDriver is setup
                        if (otherTrack.animatable != null
                            && otherTrack != track //dumb, but we need to be sure.
                            && !mySiblingAnimatables.Contains(otherTrack.animatable)
                            && allMyChildAnimatables.Contains(otherTrack.animatable)
                            && !obscuredTracks.Contains(otherTrack)
                            )
                        {
                            /* NOTE:
                            * if any of my children contain the other animatable.
                            * Ideally we'd filter so only direct "animatableTargets" potentialy count here,
                            * but that's subtle and dumb. 
                            * Not going to do, don't want to work that logic out. */

                            obscuredTracks.Add(otherTrack);
                        }
                    }
                }
            }

            return obscuredTracks;
        }

        /// <summary>
        /// Try to get an animatable that has the incoming animatable as a subAnimatable, 
        /// so I can get an animatableDriver and actually evaluate for valid animation tracks
        /// </summary>
        public IAnimatable GetAnimatableThatObscuresAnimatable(IAnimatable animatable)
        {
            if (animatable == null) { return null; }

            List<IAnimatable> obscuringAnimatables = new List<IAnimatable>();

            // Sibling animatables of the incoming one never count as obscuring it.
            var siblings = animatable.GetAnimatableDriver().GetAllSiblingAnimatables();

            foreach (var track in animationTracks)
            {
                if (track.animatable != null)
                {
                    if(!siblings.Contains(track.animatable))
                    {
                        var trackAnimatables = track.animatable.GetAnimatableDriver().GetAllSubAnimatables(true);
                        foreach (var trackAnimatable in trackAnimatables)
                        {
                            if (trackAnimatable == animatable)
                            {
                                obscuringAnimatables.Add(track.animatable);
                            }
                        }
                    }
                }
            }

            IAnimatable returnedAnimatable = null;

            // Recursion keeps the first candidate that nothing obscures in turn. If every
            // candidate is itself obscured, or there are none, the result is null.
            foreach (var obscuringAnimatable in obscuringAnimatables)
            {
                if (GetAnimatableThatObscuresAnimatable(obscuringAnimatable) == null)
                {
                    returnedAnimatable = obscuringAnimatable;
                    break;
                }
            }
            return returnedAnimatable;
        }

        public List<BotKeyframe> GetAllKeyframes()
        {
            List<BotKeyframe> allKeyframes = new List<BotKeyframe>();

            foreach (var track in animationTracks)
            {
                // Includes keyframes from invalid tracks, unlike GetAllCurves, which reads valid
                // tracks only.
                allKeyframes.AddRange(track.GetAllKeyframes());
            }

            return allKeyframes;
        }

        public List<IMovementCurve> GetAllCurves()
        {
            List<IMovementCurve> allCurves = new List<IMovementCurve>();

            foreach (var track in GetValidTracks())
            {
                allCurves.AddRange(track.GetAllCurves());
            }

            return allCurves;
        }

        /// <summary>
        /// Groups keyframes by their own animationTrack reference, keeping input order within each
        /// group.
        /// </summary>
        public Dictionary<BotAnimationTrack, List<BotKeyframe>> GetTracksForKeyframes(List<BotKeyframe> keyframes)
        {
            Dictionary<BotAnimationTrack, List<BotKeyframe>> trackListDict = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();

            foreach (var keyframe in keyframes)
            {
                var track = keyframe.animationTrack;

                if (trackListDict.ContainsKey(track))
                {
                    trackListDict[track].Add(keyframe);
                }
                else
                {
                    List<BotKeyframe> trackKeyframes = new List<BotKeyframe> { keyframe };
                    trackListDict[track] = trackKeyframes;
                }
            }

            return trackListDict;
        }

        public List<BotAnimationTrack> GetTracks<T>(bool validOnly) where T : BotAnimationTrack
        {
            List<BotAnimationTrack> tracksOfType = new List<BotAnimationTrack>();

            // With validOnly false, obscured tracks and tracks with a null animatable are also
            // matched against T.
            var tracksSource = validOnly ? GetValidTracks() : animationTracks;
            //skip those invalid

            foreach (var track in tracksSource)
            {
                if (track is T)
                {
                    tracksOfType.Add(track);
                }
            }

            return tracksOfType;
        }

        public List<BotKeyframe> ChangeDuration(int durationInFrames)
        {
            // The duration is capped at 14400 seconds' worth of frames. Example: at 30 FPS the cap
            // is 432000 frames.
            if (durationInFrames > 14400 * FPS)
            {
                durationInFrames = 14400 * FPS;
            }

            List<BotKeyframe> trimmedKeyframes = new List<BotKeyframe>();
            foreach (var track in animationTracks)
            {
                // Keyframes beyond the new duration are removed from every track, valid or not,
                // and returned to the caller before the new duration is stored.
                trimmedKeyframes.AddRange(track.TrimKeyframesAfterFrame(durationInFrames));
            }

            this.durationInFrames = durationInFrames;
            return trimmedKeyframes;
        }

        /// <summary>
        /// After loading, each movement keyframe recomputes its cached auto-bezier value; other
        /// keyframe types are skipped.
        /// </summary>
        internal void InitAsRestored()
        {
            foreach (var track in animationTracks)
            {
                foreach (var keyframe in track.GetAllKeyframes())
                {
                    if (keyframe is MovementKeyframe)
                    {
                        (keyframe as MovementKeyframe).CacheDesiredXForAutoBezier();
                    }
                }
            }
        }


        /// <summary>
        /// Returns the first marker on the frame, or null if there is none.
        /// </summary>
        public AnimationMarker GetMarkerForFrame(int frame)
        {
            foreach (var marker in markers)    
            {
                if(marker.frame == frame)
                {
                    return marker;
                }
            }

            return null;
        }

        public AnimationMarker AddMarker(int frame)
        {
            // AddMarker keeps one marker per frame: if the frame is taken it returns null and
            // sends no event.
            if(GetMarkerForFrame(frame) == null)
            {
                var marker = new AnimationMarker(frame, null);
                markers.Add(marker);

                EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersAdded(new List<AnimationMarker> { marker }));
                return marker;
            }

            return null;
        }

        public void RestoreMarkers(List<AnimationMarker> markersToRestore)
        {
            foreach (var marker in markersToRestore)
            {
                // Restoring skips markers already in the list but does not check for frame clashes
                // or re-sort. The event still carries the full input list.
                if(!markers.Contains(marker))
                {
                    markers.Add(marker);
                }
            }

            EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersAdded(markersToRestore));
        }

        public void DeleteMarkers(List<AnimationMarker> markersToDelete)
        {
            List<ISelectable> selectablesToDeregister = new List<ISelectable>();

            foreach (var marker in markersToDelete)
            {
                if (markers.Contains(marker))
                {
                    markers.Remove(marker);
                }

                // Every requested marker is removed from the selection and deregistered, even one
                // that was not in this clip.
                selectablesToDeregister.Add(marker);
            }

            StudioSelectionManager.Instance.AnimationMarkerSelectionSet.RemoveFromSelection(selectablesToDeregister);
            StudioSelectionManager.Instance.AnimationMarkerSelectionSet.DeregisterSelectables(selectablesToDeregister);

            EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersRemoved(markersToDelete));
        }

        public void SortMarkers()
        {
            // OrderBy is stable, so markers on the same frame keep their relative order. The list
            // object is replaced, not sorted in place.
            markers = markers.OrderBy(o => o.frame).ToList();
        }


    }
}
