/*
 * Undo record for adding a clip. Apply hands the stored clip to AnimationManager.AddAnimationClip
 * and Revert removes it with DeleteAnimationClip, so redo reuses the same clip object.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango;

public class AnimatonClipCreatedCommandState : AnimationCommandState
{

    public BotAnimationClip clip;

    public override void Apply()
    {
        AnimationManager.Instance.AddAnimationClip(clip);
    }

    public override string GetName()
    {
        return "Animation Clip Created";
    }

    public override void Revert()
    {
        AnimationManager.Instance.DeleteAnimationClip(clip);
    }

    public AnimatonClipCreatedCommandState(BotAnimationClip clip) : base()
    {
        this.clip = clip;
    }
}
