/*
 * Marks a trigger at a frame and carries no other data, so a clone copies only the frame and
 * attaches to the given parent track.
 */
using JalveVio.Bottango.Articulation;

public class TriggerKeyframe : BotKeyframe
{
    public TriggerKeyframe() : base()
    {

    }

    public TriggerKeyframe(BotAnimationTrack animationTrack, int frame)
    {
        this.animationTrack = animationTrack;
        Frame = frame;
    }

    public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
    {
        return new TriggerKeyframe(parentTrack, Frame);
    }
}
