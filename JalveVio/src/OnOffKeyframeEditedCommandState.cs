/*
 * Undo record for editing an on/off keyframe's frame and on state together. The constructor saves
 * both values, and Recapture reads both after the edit. Apply and Revert write one pair, re-sort
 * the track and set the player's shouldJogToCurrent flag.
 */
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class OnOffKeyframeEditedCommandState : KeyframeEditedCommandState
{
    public OnOffKeyframe keyframe;

    public bool oldOn;
    public bool newOn;
    public override void Apply()
    {
        keyframe.Frame = newFrame;
        keyframe.on = newOn;
        // Sorting comes after the frame write, so the track's order matches the new time.
        keyframe.animationTrack.SortKeyframes();
        AnimationManager.Instance.animationPlayer.shouldJogToCurrent = true;
    }

    public override void Revert()
    {
        keyframe.Frame = oldFrame;
        keyframe.on = oldOn;
        keyframe.animationTrack.SortKeyframes();
        AnimationManager.Instance.animationPlayer.shouldJogToCurrent = true;
    }

    public OnOffKeyframeEditedCommandState(OnOffKeyframe keyframe) : base()
    {
        this.keyframe = keyframe;
        this.oldFrame = keyframe.Frame;
        this.oldOn = keyframe.on;
    }

    public override void Recapture()
    {
        this.newOn = keyframe.on;
        this.newFrame = keyframe.Frame;
    }

    public override string GetName()
    {
        return "Keyframe Modified";
    }

    public override bool IsEquivilent()
    {
        // A null keyframe counts as no change.
        if (keyframe == null)
        {
            return true;
        }

        // A change in either the on state or the frame makes the record count; e.g. frame 10 to 10
        // with on going from false to true returns false.
        if (this.newOn != this.oldOn)
        {
            return false;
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
