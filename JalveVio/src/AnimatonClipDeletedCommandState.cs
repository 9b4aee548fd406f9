/*
 * Undo record for removing a clip, optionally with a replacement clip. Apply deletes the clip,
 * passing the replacement when one exists. Revert adds the clip back and then deletes the
 * replacement.
 */
using JalveVio.Bottango.Articulation;

public class AnimatonClipDeletedCommandState : AnimationCommandState
{

    public BotAnimationClip clip;

    /// <summary>
    /// Null when no replacement is involved; both Apply and Revert check it before using it.
    /// </summary>
    public BotAnimationClip replacementClip; //nullable

    public override void Apply()
    {
        if (replacementClip != null)
        {
            AnimationManager.Instance.DeleteAnimationClip(clip, replacementClip);
        } else
        {
            AnimationManager.Instance.DeleteAnimationClip(clip);
        }
    }

    public override string GetName()
    {
        return "Animation Clip Deleted";
    }

    public override void Revert()
    {
        AnimationManager.Instance.AddAnimationClip(clip);
        if(replacementClip != null)
        {
            AnimationManager.Instance.DeleteAnimationClip(replacementClip);
        }
    }

    public AnimatonClipDeletedCommandState(BotAnimationClip clip, BotAnimationClip replacementClip) : base()
    {
        this.clip = clip;
        this.replacementClip = replacementClip;
    }
}
