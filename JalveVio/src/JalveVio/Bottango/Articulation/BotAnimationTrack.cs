/*
 * Holds a track's keyframes and markers, answers time and frame queries against them, and keeps
 * the UI and selection in step when they change. The neighbour lookups and GetAllCurves use list
 * positions, so they rely on keyframes being sorted by Frame; AddKeyframes and RemoveKeyframes
 * re-sort after editing. Seconds and frames are converted through parentClip.FPS, so parentClip
 * must be set before any time-based query. Subclasses supply curves, driver targets and inserted
 * keyframes through virtual hooks, which return empty results or null here.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;


namespace JalveVio.Bottango.Articulation
{
    public abstract class BotAnimationTrack : ISelectable
    {
        /// <summary>
        /// Kept ordered by Frame through SortKeyframes, and position in this list is what the
        /// before/after, first/last and curve methods treat as neighbour order.
        /// </summary>
        public List<BotKeyframe> keyframes = new List<BotKeyframe>();
        public List<AnimationMarker> markers = new List<AnimationMarker>();

        /// <summary>
        /// May be null, in which case GetAnimatableDriver returns null.
        /// </summary>
        public IAnimatable animatable = null;
        /// <summary>
        /// Supplies the FPS for every seconds-to-frame conversion in the time lookups, and those
        /// lookups read it directly, so it must be set before they are called.
        /// </summary>
        public BotAnimationClip parentClip = null;

        public string cachedAnimatableName = "";

        /// <summary>
        /// Not serialized. While true, AddKeyframes skips CacheDesiredXForAutoBezier on added
        /// keyframes and their neighbours, but the rebalancing still happens.
        /// </summary>
        [JsonIgnore]
        public bool supressRecacheAutoX = false;



        public BotAnimationTrack() { }


        public BotAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip)
        {
            this.animatable = animatable;
            this.parentClip = parentClip;
        }

        public abstract BotAnimationTrack CreateClone(BotAnimationClip parentClip);

        public abstract bool IsGraphable();

        /// <summary>
        /// Returns a new list, so callers can add or remove entries without changing this track's
        /// keyframes; the keyframe objects themselves are shared.
        /// </summary>
        public virtual List<BotKeyframe> GetAllKeyframes()
        {
            List<BotKeyframe> fullList = new List<BotKeyframe>();
            fullList.AddRange(keyframes);
            return fullList;
        }

        public IAnimatableDriver GetAnimatableDriver()
        {
            if (animatable != null)
                return animatable.GetAnimatableDriver();
            return null;
        }

        /// <summary>
        /// A base track has no driver target; overrides compute one for a time given in seconds.
        /// </summary>
        public virtual IAnimatableDriverTarget GetDriverTarget(float playTime)
        {
            return null;
        }

        /// <summary>
        /// The result of resolving a play time against the keyframes: use the home target, hold a
        /// single keyframe, or blend between two keyframes at normalizedPosition, where 0 is the
        /// first and 1 is the second.
        /// </summary>
        public struct TimeframePosition
        {
            public enum UseType
            {
                UseHome,
                UseKey1,
                UseNormalizedPositon
            }
            public UseType useType;
            public BotKeyframe botKeyframe1;
            public BotKeyframe botKeyframe2;
            public float normalizedPosition;

            public TimeframePosition(UseType useType = UseType.UseHome)
            {
                this.useType = UseType.UseHome;
                this.normalizedPosition = 0f;
                this.botKeyframe1 = null;
                this.botKeyframe2 = null;
            }

            public TimeframePosition(BotKeyframe botKeyframe)
            {
                this.useType = UseType.UseKey1;
                this.normalizedPosition = 0f;
                this.botKeyframe1 = botKeyframe;
                this.botKeyframe2 = null;
            }

            public TimeframePosition(float normalizedPosition, BotKeyframe botKeyframe1, BotKeyframe botKeyframe2)
            {
                this.useType = UseType.UseNormalizedPositon;
                this.normalizedPosition = normalizedPosition;
                this.botKeyframe1 = botKeyframe1;
                this.botKeyframe2 = botKeyframe2;
            }
        }
        /// <summary>
        /// Resolves playTime (seconds) in this order: an exact keyframe match, then the latest
        /// earlier keyframe, then a second keyframe after it. Example at 30 fps with keys at frames
        /// 30 and 60: playTime 1.5 gives key1 at 1.0 s, key2 at 2.0 s and normalizedPosition 0.5;
        /// playTime 0.5 gives UseKey1 on frame 30; an empty track gives UseHome.
        /// </summary>
        public TimeframePosition GetTimeframePosition(float playTime, int fps)
        {
            BotKeyframe exactTime = GetKeyframeFromPlaytime(playTime);

            if (exactTime != null)
                return new TimeframePosition(exactTime);

            BotKeyframe key1 = GetKeyframeOrEarlier(playTime);
            // When playTime precedes every keyframe, the first keyframe is used so the track holds
            // that value instead of going home.
            if (key1 == null && keyframes.Count > 0)
                key1 = keyframes[0];

            BotKeyframe key2 = null;
            // key2 is only looked up when playTime is at or after key1, so in the fallback case
            // above it stays null and the result is UseKey1. After the last keyframe
            // GetKeyframeAfterKeyframe also returns null, which holds the last value.
            if (key1 != null && playTime >= key1.Frame / (float)parentClip.FPS)
            {
                key2 = GetKeyframeAfterKeyframe(key1);
            }

            if (key1 == null)
                return new TimeframePosition(TimeframePosition.UseType.UseHome);

            if (key2 == null)
                return new TimeframePosition(key1);

            float key1Time = key1.Frame / (float)fps;
            float key2Time = key2.Frame / (float)fps;
            // Mathf.InverseLerp clamps to 0..1; for key times 1.0 and 2.0 with playTime 1.5 it
            // gives 0.5.
            float normalizedPosition = Mathf.InverseLerp(key1Time, key2Time, playTime);

            return new TimeframePosition(normalizedPosition, key1, key2);
        }

        public virtual void HandlePlayStopped()
        {
            //do nothing
        }

        /// <summary>
        /// gets the complete list of curves associated with this track
        /// </summary>
        public virtual List<IMovementCurve> GetAllCurves()
        {
            // Builds one group of curves per consecutive pair, so n keyframes give n-1 segments
            // and fewer than two keyframes give an empty list; the pairs are only in time order if
            // keyframes is sorted.
            List<IMovementCurve> fullList = new List<IMovementCurve>();

            if (keyframes.Count > 1)
            {
                for (int i = 0; i < keyframes.Count - 1; i++)
                {
                    fullList.AddRange
                        (
                        GetMovementCurvesForKeyframes(keyframes[i], keyframes[i + 1])
                        );
                }
            }

            return fullList;
        }

        //gets all curves between 2 given keyframes
        protected virtual List<IMovementCurve> GetMovementCurvesForKeyframes(
            BotKeyframe keyframe1, BotKeyframe keyframe2)
        {
            return new List<IMovementCurve>();//everything else
        }

        /// <summary>
        /// A linear scan for an exact integer frame match that returns the first match, or null.
        /// </summary>
        public BotKeyframe GetKeyframeFromFrame(int frame)
        {
            for (int index = 0; index < keyframes.Count; index++)
            {
                if (keyframes[index].Frame == frame)
                    return keyframes[index];
            }
            return null;
        }

        public (BotKeyframe left, BotKeyframe right) GetKeyframeNeighbors(BotKeyframe keyframe)
        {
            BotKeyframe prevKeyframe = GetKeyframeBeforeKeyframe(keyframe);
            BotKeyframe nextkeyframe = GetKeyframeAfterKeyframe(keyframe);
            return (prevKeyframe, nextkeyframe);
        }

        /// <summary>
        /// Compares in seconds with Mathf.Approximately, so a keyframe matches when its time is
        /// within float tolerance of playTime; returns null when none does.
        /// </summary>
        public BotKeyframe GetKeyframeFromPlaytime(float playTime)
        {
            foreach (BotKeyframe botKeyframe in keyframes)
            {
                if (Mathf.Approximately(botKeyframe.Frame / (float)parentClip.FPS, playTime))
                    return botKeyframe;
            }
            return null;
        }

        /// <summary>
        /// Returns the keyframe exactly at playTime if there is one, else the one with the highest
        /// Frame whose time is strictly earlier, else null. Example at 30 fps with keys at frames
        /// 10 and 20: playTime 0.5 gives frame 10 and playTime 0.2 gives null.
        /// </summary>
        public BotKeyframe GetKeyframeOrEarlier(float playTime)
        {
            if (GetKeyframeFromPlaytime(playTime) != null)
                return GetKeyframeFromPlaytime(playTime);


            BotKeyframe earlierKeyframe = null;

            for (int index = 0; index < keyframes.Count; index++)
            {
                if ((keyframes[index].Frame / (float)parentClip.FPS) < playTime)
                {
                    if (earlierKeyframe == null ||
                        keyframes[index].Frame > earlierKeyframe.Frame)
                        earlierKeyframe = keyframes[index];
                }
            }
            return earlierKeyframe;
        }

        /// <summary>
        /// Mirrors GetKeyframeOrEarlier: an exact match first, else the lowest Frame at or after
        /// playTime, or null when every keyframe is earlier.
        /// </summary>
        public BotKeyframe GetKeyframeOrLater(float playTime)
        {
            if (GetKeyframeFromPlaytime(playTime) != null)
                return GetKeyframeFromPlaytime(playTime);


            BotKeyframe laterKeyframe = null;

            for (int index = 0; index < keyframes.Count; index++)
            {
                if ((keyframes[index].Frame / (float)parentClip.FPS) >= playTime)
                {
                    if (laterKeyframe == null ||
                        keyframes[index].Frame < laterKeyframe.Frame)
                        laterKeyframe = keyframes[index];
                }
            }


            return laterKeyframe;
        }

        /// <summary>
        /// Works on list position, so it returns the next keyframe in time only when keyframes is
        /// sorted; the last keyframe gives null.
        /// </summary>
        public BotKeyframe GetKeyframeAfterKeyframe(BotKeyframe keyframe)
        {
            int index = keyframes.IndexOf(keyframe);
            if (index + 1 <= keyframes.Count - 1)
                return keyframes[index + 1];
            return null;
        }

        /// <summary>
        /// A keyframe sitting exactly on targetFrame is excluded. With keys at 10 and 20, target 20
        /// returns 10 and target 15 also returns 10, the second through converting to seconds and
        /// calling GetKeyframeOrEarlier.
        /// </summary>
        public BotKeyframe GetKeyframeBeforeFrame(int targetFrame)
        {
            BotKeyframe exactFrame = GetKeyframeFromFrame(targetFrame);
            if (exactFrame != null)
                return GetKeyframeBeforeKeyframe(exactFrame);
            return GetKeyframeOrEarlier(targetFrame / (float)parentClip.FPS);
        }

        /// <summary>
        /// Follows the same pattern forward: with keys at 10 and 20, target 10 returns 20 and
        /// target 15 also returns 20.
        /// </summary>
        public BotKeyframe GetKeyframeAfterFrame(int targetFrame)
        {
            BotKeyframe exactFrame = GetKeyframeFromFrame(targetFrame);
            if (exactFrame != null)
                return GetKeyframeAfterKeyframe(exactFrame);
            return GetKeyframeOrLater(targetFrame / (float)parentClip.FPS);
        }

        /// <summary>
        /// Returns null for the first keyframe and for a keyframe not on this track, since IndexOf
        /// then gives -1 and the index drops below zero.
        /// </summary>
        public BotKeyframe GetKeyframeBeforeKeyframe(BotKeyframe keyframe)
        {
            int index = keyframes.IndexOf(keyframe);
            if (index - 1 >= 0)
                return keyframes[index - 1];
            return null;
        }

        public bool KeyframeIsFirstKeyframe(BotKeyframe keyframe)
        {
            return keyframes.IndexOf(keyframe) == 0;
        }

        public bool KeyframeIsLastKeyframe(BotKeyframe keyframe)
        {
            return keyframes.IndexOf(keyframe) == keyframes.Count - 1;
        }


        //should set the keyframe at this time if one is there, 
        //    or it should return an new cleared animation target to fill in values
        public virtual List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame)
        {
            return new List<KeyframeInsertResult>();
        }


        /// <summary>
        /// Returned by SetKeyframeOrGetAnInsert. It holds the new keyframe plus the neighbour
        /// records for the keyframes before and after it, and either record may be null.
        /// </summary>
        public class KeyframeInsertResult
        {
            public BotKeyframe insertedFrame;
            public KeyframeInsertionNeighbor prevNeighbor;
            public KeyframeInsertionNeighbor nextNeighbor;
            public KeyframeInsertResult(BotKeyframe insertedFrame,
                KeyframeInsertionNeighbor prevNeighbor, KeyframeInsertionNeighbor nextNeighbor)
            {
                this.insertedFrame = insertedFrame;
                this.prevNeighbor = prevNeighbor;
                this.nextNeighbor = nextNeighbor;
            }
        }

        protected virtual BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
        {
            return null;
        }

        /// <summary>
        /// The parameter shadows the field, so this.keyframes is the track's list. Keyframes not on
        /// the track are skipped, but the removed event and the selection deregistration still
        /// receive the full list as passed.
        /// </summary>
        public void RemoveKeyframes(List<BotKeyframe> keyframes)
        {
            foreach (BotKeyframe botKeyframe in keyframes)
            {
                if (this.keyframes.Contains(botKeyframe))
                    this.keyframes.Remove(botKeyframe);
            }
            SortKeyframes();
            EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesRemovedFromTrack(this, keyframes));

            List<ISelectable> selectables = new List<ISelectable>();
            foreach (BotKeyframe botKeyframe in keyframes)
            {
                selectables.Add(botKeyframe);
            }
            StudioSelectionManager.Instance.KeyframeSelectionSet.DeregisterSelectables(selectables);
        }

        /// <summary>
        /// Collects the matches first and removes them afterwards, because removing from keyframes
        /// inside the foreach would invalidate the enumerator. Example: keys at 10, 20 and 30 with
        /// lastValidFrame 20 removes and returns only 30.
        /// </summary>
        public List<BotKeyframe> TrimKeyframesAfterFrame(int lastValidFrame)
        {
            List<BotKeyframe> trimmedKeyframes = new List<BotKeyframe>();
            foreach (BotKeyframe botKeyframe in keyframes)
            {
                if (botKeyframe.Frame > lastValidFrame)
                    trimmedKeyframes.Add(botKeyframe);
            }

            RemoveKeyframes(trimmedKeyframes);

            return trimmedKeyframes;
        }

        /// <summary>
        /// A keyframe whose Frame already exists on the track is merged into the existing keyframe
        /// through ReplaceDataFromNewKeyframe instead of being added, which keeps frames unique.
        /// The others are appended and the list re-sorted before any neighbour lookup.
        /// </summary>
        public void AddKeyframes(List<BotKeyframe> targetKeyframes)
        {
            List<BotKeyframe> updatedKeyframes = new List<BotKeyframe>();
            List<BotKeyframe> actualNewKeyframes = new List<BotKeyframe>();

            foreach (BotKeyframe newKeyframe in targetKeyframes)
            {
                BotKeyframe updatedKeyframe = GetKeyframeFromFrame(newKeyframe.Frame);
                if (updatedKeyframe != null)
                {
                    updatedKeyframe.ReplaceDataFromNewKeyframe(newKeyframe);
                    updatedKeyframes.Add(updatedKeyframe);
                }
                else//allow adding at the exact same time as existing target as keyframe
                {
                    actualNewKeyframes.Add(newKeyframe);
                }
            }

            keyframes.AddRange(actualNewKeyframes);
            SortKeyframes();

            // These neighbour lookups run on the sorted list, so they see where each added
            // keyframe landed.
            foreach (var newKeyframe in targetKeyframes)
            {
                if (newKeyframe is MovementKeyframe)
                {
                    BotKeyframe oldPrev = GetKeyframeBeforeKeyframe(newKeyframe);
                    BotKeyframe oldNext = GetKeyframeAfterKeyframe(newKeyframe);

                    // When the keyframe has keyframes on both sides, no rebalancing happens. When
                    // it sits at either end, it and whichever neighbour exists are rebalanced.
                    bool surroundingKeyframesBothExisted = oldPrev != null && oldNext != null;
                    if (!surroundingKeyframesBothExisted)
                    {
                        (newKeyframe as MovementKeyframe).ReballanceAutoBezier(false);
                    }

                    // Desired X is recached for the keyframe and both neighbours whatever their
                    // position, unless suppression is on.
                    if (!supressRecacheAutoX)
                    {
                        (newKeyframe as MovementKeyframe).CacheDesiredXForAutoBezier();
                    }

                    if (oldPrev != null && oldPrev is MovementKeyframe)
                    {
                        if (!surroundingKeyframesBothExisted)
                        {
                            (oldPrev as MovementKeyframe).ReballanceAutoBezier(false);
                        }

                        if (!supressRecacheAutoX)
                        {
                            (oldPrev as MovementKeyframe).CacheDesiredXForAutoBezier();
                        }
                    }
                    if (oldNext != null && oldNext is MovementKeyframe)
                    {
                        if (!surroundingKeyframesBothExisted)
                        {
                            (oldNext as MovementKeyframe).ReballanceAutoBezier(false);
                        }

                        if (!supressRecacheAutoX)
                        {
                            (oldNext as MovementKeyframe).CacheDesiredXForAutoBezier();
                        }
                    }
                }
            }

            // Separate events report the truly added keyframes and the merged ones, and no event
            // is sent for an empty group.
            if (actualNewKeyframes.Count > 0)
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesAddedToTrack(this, actualNewKeyframes));

            if (updatedKeyframes.Count > 0)
                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(this, updatedKeyframes, false));
        }


        /// <summary>
        /// Replaces the list with a new instance. OrderBy is stable, so keyframes on the same frame
        /// keep their relative order, and anything holding the previous list will not see later
        /// changes.
        /// </summary>
        public virtual void SortKeyframes()
        {
            keyframes = keyframes.OrderBy(o => o.Frame).ToList();
        }



        //MARKERS
        public AnimationMarker GetMarkerForFrame(int frame)
        {
            // Returns the first marker on exactly that frame, or null.
            foreach (AnimationMarker m in markers)
            {
                if (m.frame == frame)
                    return m;
            }
            return null;
        }

        /// <summary>
        /// Markers are unique per frame: when one already exists there, this returns null and sends
        /// no event.
        /// </summary>
        public AnimationMarker AddMarker(int frame)
        {
            if (GetMarkerForFrame(frame) == null)
            {
                AnimationMarker newMarker = new AnimationMarker(frame, this);
                markers.Add(newMarker);
                EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersAdded(new List<AnimationMarker>() { newMarker }));
                return newMarker;
            }
            return null;
        }

        /// <summary>
        /// Markers already present are not duplicated, but the added event still carries the whole
        /// list passed in.
        /// </summary>
        public void RestoreMarkers(List<AnimationMarker> markersToRestore)
        {
            foreach (AnimationMarker marker in markersToRestore)
            {
                if (!markers.Contains(marker))
                    markers.Add(marker);
            }
            EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersAdded(markersToRestore));
        }

        /// <summary>
        /// Each marker is cleared from the selection before it is deregistered, and it is processed
        /// even if it was not on this track.
        /// </summary>
        public void DeleteMarkers(List<AnimationMarker> markersToDelete)
        {
            List<ISelectable> selectables = new List<ISelectable>();
            foreach (AnimationMarker marker in markersToDelete)
            {
                if (markers.Contains(marker))
                    markers.Remove(marker);
                selectables.Add(marker);
            }
            StudioSelectionManager.Instance.AnimationMarkerSelectionSet.RemoveFromSelection(selectables);
            StudioSelectionManager.Instance.AnimationMarkerSelectionSet.DeregisterSelectables(selectables);
            EventsManager.Instance.SendEvent(new UIEvent_AnimationMarkersRemoved(markersToDelete));
        }

        /// <summary>
        /// AddMarker and RestoreMarkers append without sorting, so markers are in frame order only
        /// after this runs.
        /// </summary>
        public void SortMarkers()
        {
            markers = markers.OrderBy(o => o.frame).ToList();
        }







    }
}
