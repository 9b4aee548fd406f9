/*
 * Undo record for changing which clip is selected. Apply and Revert call SelectAnimationClip with
 * the new or previous clip, passing null and false for its other two arguments.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

public class AnimatonClipSelectionChangedCommandState : AnimationCommandState
{
    public BotAnimationClip previousSelection;
    public BotAnimationClip newSelection;

    public override void Apply()
    {
        AnimationManager.Instance.SelectAnimationClip(newSelection, null, false);
    }

    public override void Revert()
    {
        AnimationManager.Instance.SelectAnimationClip(previousSelection, null, false);
    }

    public override string GetName()
    {
        return "Animation Clip Selection";
    }

    public AnimatonClipSelectionChangedCommandState(BotAnimationClip previousSelection, BotAnimationClip newSelection) : base()
    {
        this.previousSelection = previousSelection;
        this.newSelection = newSelection;
    }
    /// <summary>
    /// Returns false, so a change of selection is not reported as affecting save state.
    /// </summary>
    public override bool EffectsSaveState()
    {
        return false;
    }

    /// <summary>
    /// Selecting the clip that was already selected, compared by reference, makes the record a
    /// no-op.
    /// </summary>
    public override bool IsEquivilent()
    {
        return previousSelection == newSelection;
    }
}
