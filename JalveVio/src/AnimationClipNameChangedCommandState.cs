/*
 * Undo record for renaming a clip. Apply writes newName and Revert writes oldName straight onto
 * the stored clip object.
 */
using JalveVio.Bottango.Articulation;

public class AnimationClipNameChangedCommandState : AnimationCommandState
{
    /// <summary>
    /// The clip is held directly, so the rename works whether or not this clip is selected.
    /// </summary>
    public BotAnimationClip clip;

    public string oldName;
    public string newName;
    public override void Apply()
    {
        clip.name = newName;
    }

    public override string GetName()
    {
        return "Clip Name";
    }

    public override void Revert()
    {
        clip.name = oldName;
    }

    public AnimationClipNameChangedCommandState(string oldName, string newName, BotAnimationClip clip) : base()
    {
        this.oldName = oldName;
        this.newName = newName;
        this.clip = clip;
    }
}
