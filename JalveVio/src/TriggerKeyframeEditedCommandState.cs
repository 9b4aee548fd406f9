/*
 * Undo record for moving a trigger keyframe. The constructor saves its frame, and Recapture reads
 * the frame after the edit. Apply and Revert write one value, re-sort the track's keyframes and
 * set shouldJogToCurrent on the animation player.
 */
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class TriggerKeyframeEditedCommandState : KeyframeEditedCommandState
{
    public TriggerKeyframe keyframe;
    public override void Apply()
    {
        keyframe.Frame = newFrame;
        keyframe.animationTrack.SortKeyframes();
        // The flag is set on undo and redo alike, after the track has been re-sorted.
        AnimationManager.Instance.animationPlayer.shouldJogToCurrent = true;
    }

    public override void Revert()
    {
        keyframe.Frame = oldFrame;
        keyframe.animationTrack.SortKeyframes();
        AnimationManager.Instance.animationPlayer.shouldJogToCurrent = true;
    }

    public TriggerKeyframeEditedCommandState(TriggerKeyframe keyframe) : base()
    {
        this.keyframe = keyframe;
        this.oldFrame = keyframe.Frame;
    }

    public override void Recapture()
    {
        newFrame = keyframe.Frame;
    }

    public override string GetName()
    {
        return "Keyframe Modified";
    }

    /// <summary>
    /// A null keyframe makes the record a no-op; otherwise only the frame decides, e.g. 40 to 40 is
    /// equivalent.
    /// </summary>
    public override bool IsEquivilent()
    {
        if (keyframe == null)
        {
            return true;
        }

        if (this.newFrame != this.oldFrame)
        {
            return false;
        }

        return true;
    }

    public override BotKeyframe GetKeyframe()
    {
        return keyframe;
    }
}
