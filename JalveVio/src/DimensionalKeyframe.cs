/*
 * Holds one frame's keyframes for up to three axes, and any of them may be null. Cloning clones
 * each present axis keyframe against the new parent track and keeps the frame number. Replacing
 * data copies the three references across without cloning them.
 */
using JalveVio.Bottango.Articulation;

public class DimensionalKeyframe : BotKeyframe
{
    public MovementKeyframe keyframeX;
    public MovementKeyframe keyframeY;
    public MovementKeyframe keyframeZ;

    public DimensionalKeyframe() : base()
    {

    }


    public DimensionalKeyframe(BotAnimationTrack animationTrack, int frame, MovementKeyframe keyframeX, MovementKeyframe keyframeY, MovementKeyframe keyframeZ)
    {
        this.animationTrack = animationTrack;
        Frame = frame;
        this.keyframeX = keyframeX;
        this.keyframeY = keyframeY;
        this.keyframeZ = keyframeZ;
    }

    public override void ReplaceDataFromNewKeyframe(BotKeyframe botKeyframe)
    {
        base.ReplaceDataFromNewKeyframe(botKeyframe);
        // The cast throws if the source is not a DimensionalKeyframe.
        this.keyframeX = ((DimensionalKeyframe)botKeyframe).keyframeX;
        this.keyframeY = ((DimensionalKeyframe)botKeyframe).keyframeY;
        this.keyframeZ = ((DimensionalKeyframe)botKeyframe).keyframeZ;
    }

    public override BotKeyframe CreateClone(BotAnimationTrack parentTrack)
    {
        MovementKeyframe keyframeXClone = null;
        if (keyframeX != null)
        {
            keyframeXClone = keyframeX.CreateClone(parentTrack) as MovementKeyframe;
        }
        MovementKeyframe keyframeYClone = null;
        if (keyframeY != null)
        {
            keyframeYClone = keyframeY.CreateClone(parentTrack) as MovementKeyframe;
        }
        MovementKeyframe keyframeZClone = null;
        if (keyframeZ != null)
        {
            keyframeZClone = keyframeZ.CreateClone(parentTrack) as MovementKeyframe;
        }

        return new DimensionalKeyframe(parentTrack, Frame, keyframeXClone, keyframeYClone, keyframeZClone);
    }
}
