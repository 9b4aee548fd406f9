/*
 * Animates a momentary trigger. A trigger target is produced only inside a one-frame window
 * starting at a keyframe, and the driver's home target is used otherwise. Keyframes carry nothing
 * beyond their frame, so writing does nothing when the selected frame already holds one and
 * otherwise inserts a new keyframe. Each keyframe yields effector curves at its time in seconds,
 * and the track is never graphed.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

public class TriggerAnimationTrack : BotAnimationTrack
{
    public TriggerAnimationTrack() : base()
    {

    }

    public TriggerAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip) : base(animatable, parentClip)
    {

    }

    public override IAnimatableDriverTarget GetDriverTarget(float playTime)
    {
        IAnimatableDriver driver = GetAnimatableDriver();

        TimeframePosition timeframePosition = GetTimeframePosition(playTime, parentClip.FPS);

        float time;
        switch (timeframePosition.useType)
        {
            case TimeframePosition.UseType.UseHome:
                {
                    return driver.GetHomeTarget();
                }
            case TimeframePosition.UseType.UseNormalizedPositon:
            case TimeframePosition.UseType.UseKey1:
                {
                    // Example at 30 FPS with a keyframe at frame 15 (0.5 s): play times from 0.5 s
                    // to about 0.5333 s fire the trigger, with both ends inclusive, and later
                    // times fall back to home.
                    time = playTime - ((float)timeframePosition.botKeyframe1.Frame / (float)parentClip.FPS);
                    if (time >= 0 && time <= (1f / parentClip.FPS))
                    {
                        return new TriggerDriverTarget(driver);
                    }
                    else
                    {
                        return driver.GetHomeTarget();
                    }
                }
        }
        return driver.GetHomeTarget();
    }


    public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame)
    {
        // The check uses the manager's selected frame rather than the frame argument. If a
        // keyframe exists there, nothing is added and an empty result list is returned.
        BotKeyframe existingKeyframe = GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame);
        if (existingKeyframe != null)
        {
            return new List<KeyframeInsertResult>();
        }

        BotKeyframe keyframeInTimeline = GetInsertedKeyframe(driverTarget, frame) as TriggerKeyframe;
        List<BotKeyframe> keyframes = new List<BotKeyframe>();
        keyframes.Add(keyframeInTimeline);
        AddKeyframes(keyframes);

        List<KeyframeInsertResult> results = new List<KeyframeInsertResult>();
        results.Add(new KeyframeInsertResult(keyframeInTimeline, null, null));
        return results;
    }
    /// <summary>
    /// The driver target is ignored; only the frame is recorded.
    /// </summary>
    protected override BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
    {
        return new TriggerKeyframe(this, frame);
    }

    public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
    {
        TriggerAnimationTrack clone = new TriggerAnimationTrack(animatable, parentClip);

        List<BotKeyframe> keyframeClones = new List<BotKeyframe>();
        foreach (var keyframe in keyframes)
        {
            keyframeClones.Add(keyframe.CreateClone(clone));
        }
        clone.AddKeyframes(keyframeClones);
        return clone;
    }

    public override List<IMovementCurve> GetAllCurves()
    {
        //create a list to hold the new curves
        List<IMovementCurve> triggerEffectorCurves = new List<IMovementCurve>();

        foreach (var keyframe in keyframes)
        {
            // Each curve is placed at the keyframe's time in seconds.
            TriggerEffectorMovementCurve newCurve = new TriggerEffectorMovementCurve(GetAnimatableDriver(), (float)keyframe.Frame / (float)parentClip.FPS, null);
            triggerEffectorCurves.AddRange(GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(newCurve, true));
        }

        return triggerEffectorCurves;
    }

    public override bool IsGraphable()
    {
        return false;
    }
}
