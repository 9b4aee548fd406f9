/*
 * A selectable marker at one frame of an animation track. Clone copies the frame and the track
 * reference but not the title, so the copy's title is null.
 */
using JalveVio.Bottango.Articulation;

public class AnimationMarker : ISelectable
{
    public int frame;
    public string title;
    public BotAnimationTrack parentTrack;

    public AnimationMarker()
    {
    }

    public AnimationMarker(int frame, BotAnimationTrack parentTrack)
    {
        this.frame = frame;
        this.parentTrack = parentTrack;
    }

    public AnimationMarker Clone()
    {
        return new AnimationMarker(frame, parentTrack);
    }
}
