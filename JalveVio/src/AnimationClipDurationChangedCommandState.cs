/*
 * Undo record for a change of clip length. Apply and Revert push the new or old duration into
 * whichever clip AnimationManager has selected at that moment, since no clip is stored here. When
 * the flag is set, they also move the player's work area end to the same value.
 */
using JalveVio.Bottango.Articulation;

public class AnimationClipDurationChangedCommandState : AnimationCommandState
{
    public int oldDuration;
    public int newDuration;
    /// <summary>
    /// When true, the work area end follows the duration in both directions, so undo restores the
    /// old end as well as the old length.
    /// </summary>
    private bool setDurationToMax;
    public override void Apply()
    {
        AnimationManager.Instance.selectedAnimationClip.ChangeDuration(newDuration);
        if (setDurationToMax)
        {
            AnimationManager.Instance.animationPlayer.workAreaEnd = newDuration;
        }
    }

    public override string GetName()
    {
        return "Clip Length";
    }

    public override void Revert()
    {
        AnimationManager.Instance.selectedAnimationClip.ChangeDuration(oldDuration);
        if (setDurationToMax)
        {
            AnimationManager.Instance.animationPlayer.workAreaEnd = oldDuration;
        }
    }

    public AnimationClipDurationChangedCommandState(int oldDuration, int newDuration, bool setDurationToMax) : base()
    {
        this.oldDuration = oldDuration;
        this.newDuration = newDuration;
        this.setDurationToMax = setDurationToMax;
    }
}
