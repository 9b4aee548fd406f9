/*
 * Animates a boolean on/off state. The value at a play time is the on flag of the governing
 * keyframe, or the driver's home target when no keyframe applies. Writing when the selected frame
 * already holds a keyframe edits its flag in place and raises a keyframes-changed event instead of
 * inserting. Each keyframe becomes effector curves at its time in seconds, and the track is never
 * graphed.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

public class OnOffAnimationTrack : BotAnimationTrack
{
    public OnOffAnimationTrack() : base()
    {

    }

    public OnOffAnimationTrack(IAnimatable animatable, BotAnimationClip parentClip) : base(animatable, parentClip)
    {

    }

    public override IAnimatableDriverTarget GetDriverTarget(float playTime)
    {
        IAnimatableDriver driver = GetAnimatableDriver();

        TimeframePosition timeframePosition = GetTimeframePosition(playTime, parentClip.FPS);

        switch (timeframePosition.useType)
        {
            case TimeframePosition.UseType.UseHome:
                {
                    return driver.GetHomeTarget();
                }
            // There is no blending between states: in both cases the first keyframe's flag is used
            // as it is.
            case TimeframePosition.UseType.UseNormalizedPositon:
            case TimeframePosition.UseType.UseKey1:
                {
                    return new OnOffDriverTarget(driver, (timeframePosition.botKeyframe1 as OnOffKeyframe).on);
                }
        }
        return driver.GetHomeTarget();
    }

    public override List<KeyframeInsertResult> SetKeyframeOrGetAnInsert(IAnimatableDriverTarget driverTarget, int frame)
    {
        // The existing-keyframe check looks at the manager's selected frame, not the frame
        // argument, while a new keyframe is inserted at the frame argument.
        BotKeyframe existingKeyframe = GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame);
        if(existingKeyframe != null)
        {
            ((OnOffKeyframe)existingKeyframe).on = ((OnOffDriverTarget)driverTarget).on;
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_AnimationKeyframesChanged(existingKeyframe, false));
            // An in-place edit returns no insert results.
            return new List<KeyframeInsertResult>();
        }

        BotKeyframe keyframeInTimeline = GetInsertedKeyframe(driverTarget, frame) as OnOffKeyframe;
        List<BotKeyframe> keyframes = new List<BotKeyframe>();
        keyframes.Add(keyframeInTimeline);
        AddKeyframes(keyframes);

        List<KeyframeInsertResult> results = new List<KeyframeInsertResult>();
        results.Add(new KeyframeInsertResult(keyframeInTimeline, null, null));
        return results;
    }

    protected override BotKeyframe GetInsertedKeyframe(IAnimatableDriverTarget driverTarget, int frame)
    {
        return new OnOffKeyframe(this, frame, (driverTarget as OnOffDriverTarget).on);
    }

    public override BotAnimationTrack CreateClone(BotAnimationClip parentClip)
    {
        OnOffAnimationTrack clone = new OnOffAnimationTrack(animatable, parentClip);

        List<BotKeyframe> keyframeClones = new List<BotKeyframe>();
        foreach (var keyframe in this.keyframes)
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
        
        // The foreach casts every keyframe to OnOffKeyframe, so a keyframe of any other type in
        // this track throws.
        foreach (OnOffKeyframe keyframe in this.keyframes)
        {
            // The time is the frame in seconds; for example, frame 60 at 24 FPS gives 2.5 s.
            OnOffEffectorMovementCurve newCurve = new OnOffEffectorMovementCurve(GetAnimatableDriver(), keyframe.on, (float)keyframe.Frame / (float)parentClip.FPS, null);
            triggerEffectorCurves.AddRange(GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(newCurve, true));
        }

        return triggerEffectorCurves;
    }

    public override bool IsGraphable()
    {
        return false;
    }
}
