/*
 * Combines up to three single-value movement tracks, one per axis, into one animation track. Its
 * targets, keyframes and curves are assembled from whichever axis tracks are present. Reads sample
 * each axis track at the same play time and pack the results into one dimensional target; writes
 * split a dimensional target back into per-axis keyframes. Axes are addressed by index 0, 1 and 2
 * for X, Y and Z. Any axis track may be null, in which case it is skipped or reported as null.
 * Curves are built over the merged, sorted set of keyframe frames from all axes, so each segment
 * spans adjacent keyframes on any axis.
 */
using System;
using System.Collections.Generic;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;

public class DimensionalAnimationTrack : BotAnimationTrack
{
    public MovementAnimationTrack internalTrackX;
    public MovementAnimationTrack internalTrackY;
    public MovementAnimationTrack internalTrackZ;
    /// <summary>
    /// Stored as given and passed unchanged to clones.
    /// </summary>
    public bool unbound;

    public DimensionalAnimationTrack() : base()
    {
        
    }

    public DimensionalAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip, bool unbound) : base(animatable, parentClip)
    {

        this.unbound = unbound;
    }

    /// <summary>
    /// Returns null for a null query or for a track that is not one of the three, so callers can
    /// tell a foreign track apart from index 0.
    /// </summary>
    public int? GetIndexForInternalTrack(MovementAnimationTrack queryTrack)
    {
        if (queryTrack == null) return null;


        if(queryTrack == internalTrackX)
            return 0;
        
        if(queryTrack == internalTrackY)
            return 1;

        if (queryTrack == internalTrackZ)
            return 2;

        return null;
    }

    /// <summary>
    /// Null axes are skipped, so list positions do not match axis indices: with only Y and Z set, Y
    /// is at position 0.
    /// </summary>
    public List<BotAnimationTrack> GetAllInternalTracks()
    {
        List<BotAnimationTrack> tracks = new List<BotAnimationTrack>();

        if (internalTrackX != null)
            tracks.Add(internalTrackX as BotAnimationTrack);
        if (internalTrackY != null)
            tracks.Add(internalTrackY as BotAnimationTrack);
        if (internalTrackZ != null)
            tracks.Add(internalTrackZ as BotAnimationTrack);

        return tracks;
    }

    public MovementAnimationTrack GetInternalTrackFromIndex(int index)
    {
        switch (index)
        {
            case 0:
                return internalTrackX;
            case 1:
                return internalTrackY;
            case 2:
                return internalTrackZ;
            default:
                return null;
        }
    }

    /// <summary>
    /// Every present axis is sampled at the same play time. A missing axis stays null in the
    /// combined target rather than taking a default value.
    /// </summary>
    public override IAnimatableDriverTarget GetDriverTarget(float playTime)
    {
        float? targetX = null;
        float? targetY = null;
        float? targetZ = null;

        if (internalTrackX != null)
            targetX = (internalTrackX.GetDriverTarget(playTime) as MovementDriverTarget).targetMovement;
        if (internalTrackY != null)
            targetY = (internalTrackY.GetDriverTarget(playTime) as MovementDriverTarget).targetMovement;
        if (internalTrackZ != null)
            targetZ = (internalTrackZ.GetDriverTarget(playTime) as MovementDriverTarget).targetMovement;

        return new DimensionalMovementDriverTarget(GetAnimatableDriver(), targetX, targetY, targetZ);
    }

    /// <summary>
    /// Only axes that have both a value in the target and an existing track get a keyframe. The
    /// per-axis results are concatenated X, Y, Z, and each per-axis target is built with a null
    /// driver.
    /// </summary>
    public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame)
    {
        DimensionalMovementDriverTarget targed = driverTarget as DimensionalMovementDriverTarget;

        List<KeyframeInsertResult> results = new List<KeyframeInsertResult>();
        if (targed.targetMovementX.HasValue && internalTrackX != null)
            results.AddRange(internalTrackX.SetKeyframeOrGetAnInsert(new MovementDriverTarget(null, targed.targetMovementX.Value), frame));
        if (targed.targetMovementY.HasValue && internalTrackY != null)
            results.AddRange(internalTrackY.SetKeyframeOrGetAnInsert(new MovementDriverTarget(null, targed.targetMovementY.Value), frame));
        if (targed.targetMovementZ.HasValue && internalTrackZ != null)
            results.AddRange(internalTrackZ.SetKeyframeOrGetAnInsert(new MovementDriverTarget(null, targed.targetMovementZ.Value), frame));
        return results;
    }

    public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
    {
        // Each axis track is cloned on its own and its parentDimensionalTrack is set to the new
        // clone, so the cloned subtracks point at the clone rather than at this track.
        DimensionalAnimationTrack clone = new DimensionalAnimationTrack(animatable, parentClip, unbound);

        if (internalTrackX != null)
        {
            clone.internalTrackX = internalTrackX.CreateClone(parentClip) as MovementAnimationTrack;
            clone.internalTrackX.parentDimensionalTrack = clone;
        }

        if (internalTrackY != null)
        {
            clone.internalTrackY = internalTrackY.CreateClone(parentClip) as MovementAnimationTrack;
            clone.internalTrackY.parentDimensionalTrack = clone;
        }

        if (internalTrackZ != null)
        {
            clone.internalTrackZ = internalTrackZ.CreateClone(parentClip) as MovementAnimationTrack;
            clone.internalTrackZ.parentDimensionalTrack = clone;
        }
        
        return clone;
    }

    public MovementDriverTarget GetHomeTargetForSubtrack(MovementAnimationTrack track)
    {
        // Picks one axis value out of the driver's home target; a missing axis value falls back to
        // 0 through GetValueOrDefault.
        DimensionalMovementDriverTarget targed = animatable.GetAnimatableDriver().GetHomeTarget() as DimensionalMovementDriverTarget;

        if (targed != null)
        {
            if (track == internalTrackX)
                return new MovementDriverTarget(animatable.GetAnimatableDriver(), targed.targetMovementX.GetValueOrDefault());

            if (track == internalTrackY)
                return new MovementDriverTarget(animatable.GetAnimatableDriver(), targed.targetMovementY.GetValueOrDefault());

            if(track == internalTrackZ)
                return new MovementDriverTarget(animatable.GetAnimatableDriver(), targed.targetMovementZ.GetValueOrDefault());
        }
        else
        {
            // When the driver's home target is not dimensional, any track gets a target of 0.5
            // with no driver.
            return new MovementDriverTarget(null, 0.5f);
        }


        // Reached only when the home target is dimensional but the track is none of the three
        // axes.
        return null;
    }

    public override List<IMovementCurve> GetAllCurves()
    {
        //unique set of keyframe frames from all tracks
        List<int> uniqueFrames = new List<int>();

        // Collects, without duplicates, every frame that has a keyframe on any axis.
        if (internalTrackX != null)
        {
            foreach (var keyframe in internalTrackX.keyframes)
            {
                if (!uniqueFrames.Contains(keyframe.Frame))
                    uniqueFrames.Add(keyframe.Frame);
            }
        }

        if (internalTrackY != null)
        {
            foreach (var keyframe in internalTrackY.keyframes)
            {
                if (!uniqueFrames.Contains(keyframe.Frame))
                    uniqueFrames.Add(keyframe.Frame);
            }
        }

        if (internalTrackZ != null)
        {
            foreach (var keyframe in internalTrackZ.keyframes)
            {
                if (!uniqueFrames.Contains(keyframe.Frame))
                    uniqueFrames.Add(keyframe.Frame);
            }
        }

        // Sorting matters because the loop pairs neighbouring entries into segments. For example,
        // X keys at 30 and Y keys at 10 and 20 merge into 10, 20, 30, which gives the segments
        // 10-20 and 20-30.
        uniqueFrames.Sort();

        //create a list to hold the new curves
        List<IMovementCurve> dimensionalCurves = new List<IMovementCurve>();

        //if there are at least two keyframes and we could have a curve..
        if (uniqueFrames.Count > 1)
        {
            //For Every keyframe, triggered by next keyframe
            for (int i = 0; i < uniqueFrames.Count -1; i++)
            {
                // Frames become seconds through division by the clip's FPS; for example, frame 45
                // at 30 FPS is 1.5 s.
                float keyframe1PlayTime = (float)uniqueFrames[i] / (float)parentClip.FPS;
                float keyframe2PlayTime = (float)uniqueFrames[i+1] / (float)parentClip.FPS;

                BezierCurve bezierCurveX = null;
                if (internalTrackX != null)
                {
                    bezierCurveX = internalTrackX.GetBezierCurveForPlaytime(keyframe1PlayTime, keyframe2PlayTime);
                }

                BezierCurve bezierCurveY = null;
                if (internalTrackY != null)
                {
                    bezierCurveY = internalTrackY.GetBezierCurveForPlaytime(keyframe1PlayTime, keyframe2PlayTime);
                }

                BezierCurve bezierCurveZ = null;
                if (internalTrackZ != null)
                {
                    bezierCurveZ = internalTrackZ.GetBezierCurveForPlaytime(keyframe1PlayTime, keyframe2PlayTime);
                }

                // An axis without a track contributes a null curve to the combined segment curve.
                DimensionalCurvedDriverMovementCurve newCurve = new DimensionalCurvedDriverMovementCurve(animatable.GetAnimatableDriver(), bezierCurveX, bezierCurveY, bezierCurveZ, null);

                // The driver expands the combined reference curve into a list of curves, and that
                // whole list is appended.
                dimensionalCurves.AddRange(animatable.GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(newCurve, true));
            }
        }

        return dimensionalCurves;
    }

    /// <summary>
    /// Keyframes are concatenated X, then Y, then Z, as they are. A frame keyed on two axes appears
    /// twice.
    /// </summary>
    public override List<BotKeyframe> GetAllKeyframes()
    {
        //all keyframes from all tracks
        List<BotKeyframe> keyframes = new List<BotKeyframe>();

        if (internalTrackX != null)
        {
            foreach (var keyframe in internalTrackX.keyframes)
            {
                keyframes.Add(keyframe);
            }
        }

        if (internalTrackY != null)
        {
            foreach (var keyframe in internalTrackY.keyframes)
            {
                keyframes.Add(keyframe);
            }
        }

        if (internalTrackZ != null)
        {
            foreach (var keyframe in internalTrackZ.keyframes)
            {
                keyframes.Add(keyframe);
            }
        }

        return keyframes;
    }

    public override bool IsGraphable()
    {
        // A track the clip reports as invalid is excluded from graphing; any other track is
        // graphable.
        if (parentClip.GetInvalidAnimationTracks().Contains(this))
        {
            return false;
        }

        return true;
    }
}
