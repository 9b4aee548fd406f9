/*
 * Stores a single on/off flag at a frame. Cloning copies the flag and frame onto a new parent
 * track, and replacement takes the flag from another OnOffKeyframe.
 */
using JalveVio.Bottango.Articulation;

public class OnOffKeyframe : BotKeyframe
{
    public bool on;

    public OnOffKeyframe() : base()
    {

    }

    public OnOffKeyframe(BotAnimationTrack animationTrack, int frame, bool on)
    {
        this.animationTrack = animationTrack;
        Frame = frame;
        this.on = on;
    }

    public override void ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
    {
        base.ReplaceDataFromNewKeyframe(botKeyframe);
        this.on = ((OnOffKeyframe)botKeyframe).on;
    }

    public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
    {
        return new OnOffKeyframe(parentTrack, Frame, on);
    }
}
