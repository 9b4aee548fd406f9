/*
 * Undo record for moving a clip within AnimationManager's clip order. Apply and Revert call
 * SetAnimationClipIndex with the new or old index.
 */
using JalveVio.Bottango.Articulation;

public class AnimatonClipIndexChangedCommandState : AnimationCommandState
{
    public BotAnimationClip clip;
    public int newIndex;
    public int oldIndex;
    public override void Apply()
    {
        AnimationManager.Instance.SetAnimationClipIndex(clip, newIndex);
    }

    public override string GetName()
    {
        return "Animation Clip Index";
    }

    public override void Revert()
    {
        AnimationManager.Instance.SetAnimationClipIndex(clip, oldIndex);
    }

    /// <summary>
    /// Note the parameter order: new index first, then old.
    /// </summary>
    public AnimatonClipIndexChangedCommandState(BotAnimationClip clip, int newIndex, int oldIndex) : base()
    {
        this.clip = clip;
        this.newIndex = newIndex;
        this.oldIndex = oldIndex;
    }

    /// <summary>
    /// Returns false, so a reorder is not reported as affecting save state.
    /// </summary>
    public override bool EffectsSaveState()
    {
        return false;
    }

    /// <summary>
    /// An equal old and new index, e.g. 3 to 3, makes the record a no-op.
    /// </summary>
    public override bool IsEquivilent()
    {
        return newIndex == oldIndex;
    }
}
