/*
 * Undo record for toggling a clip's loop flag. Apply sets newLoop, and Revert sets its opposite,
 * since only the new value is stored.
 */
using JalveVio.Bottango.Articulation;

public class AnimatonClipLoopingChangedCommandState : AnimationCommandState
{
    public BotAnimationClip clip;
    public bool newLoop;
    public override void Apply()
    {
        clip.loop = newLoop;
    }

    public override string GetName()
    {
        return "Animation Clip Looping";
    }

    public override void Revert()
    {
        // The old value is taken to be the opposite of newLoop.
        clip.loop = !newLoop;
    }

    public AnimatonClipLoopingChangedCommandState(BotAnimationClip clip, bool newLoop) : base()
    {
        this.clip = clip;
        this.newLoop = newLoop;
    }
}
