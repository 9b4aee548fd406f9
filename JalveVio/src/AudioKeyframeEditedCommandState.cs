/*
 * Undo record for moving an audio keyframe in time. The constructor saves its frame, and Recapture
 * reads the frame after the edit. Apply and Revert write the chosen frame and re-sort the track.
 */
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class AudioKeyframeEditedCommandState : KeyframeEditedCommandState
{
    public AudioKeyframe keyframe;


    public override void Apply()
    {
        keyframe.Frame = newFrame;
        // Re-sorting after the write keeps the track's keyframe order in step with the new frame.
        keyframe.animationTrack.SortKeyframes();
    }

    public override void Recapture()
    {
        newFrame = keyframe.Frame;
    }

    public AudioKeyframeEditedCommandState(AudioKeyframe keyframe) : base()
    {
        this.keyframe = keyframe;
        this.oldFrame = keyframe.Frame;
    }

    public override void Revert()
    {
        keyframe.Frame = oldFrame;
        keyframe.animationTrack.SortKeyframes();
    }

    public override string GetName()
    {
        return "Keyframe Modified";
    }
    /// <summary>
    /// Only the frame is compared; equal frames make the record a no-op.
    /// </summary>
    public override bool IsEquivilent()
    {
        return this.newFrame == this.oldFrame;
    }
    public override BotKeyframe GetKeyframe()
    {
        return keyframe;
    }
}
