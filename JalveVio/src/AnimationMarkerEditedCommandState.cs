/*
 * Undo record for moving an animation marker. The constructor snapshots the marker's current frame
 * as oldFrame. Capture must be called after the move to fill newFrame. Apply and Revert then write
 * one value or the other back.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango;

public class AnimationMarkerEditedCommandState : AnimationCommandState
{
    public AnimationMarker marker;

    public BotAnimationClip clip;

    public int oldFrame;
    public int newFrame;

    public override void Apply()
    {
        marker.frame = newFrame;
    }

    public override string GetName()
    {
        return "Animation Marker Modified";
    }

    public override void Revert()
    {
        marker.frame = oldFrame;
    }

    /// <summary>
    /// Call once the marker has been moved; until then newFrame keeps the int default of 0, and
    /// Apply would put the marker on frame 0.
    /// </summary>
    public void Capture()
    {
        newFrame = marker.frame;
    }

    public AnimationMarkerEditedCommandState(AnimationMarker marker) : base()
    {
        this.marker = marker;
        this.oldFrame = marker.frame;
    }

    public AnimationMarkerEditedCommandState(AnimationMarker marker, BotAnimationClip clip) : base()
    {
        this.marker = marker;
        this.clip = clip;
        this.oldFrame = marker.frame;
    }
}
