/*
 * Undo record for reordering tracks. Both dictionaries map each moved track to an index. Apply and
 * Revert pass the new or old map to ChangeTrackIndexes on whichever clip is selected when they
 * run.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

public class AnimationTracksIndexesChangedCommandState : AnimationCommandState
{
    public Dictionary<BotAnimationTrack, int> newIndexes;
    public Dictionary<BotAnimationTrack, int> oldIndexes;
    public override void Apply()
    {
        AnimationManager.Instance.selectedAnimationClip.ChangeTrackIndexes(newIndexes);
    }

    public override string GetName()
    {
        // The singular name is used for zero or one moved tracks, and the plural for two or more.
        if (newIndexes.Count <= 1)
        {
            return "Animation Track Change Position";
        }
        return "Animation Tracks Change Position";
    }

    public override void Revert()
    {
        AnimationManager.Instance.selectedAnimationClip.ChangeTrackIndexes(oldIndexes);
    }

    public AnimationTracksIndexesChangedCommandState(Dictionary<BotAnimationTrack, int> newIndexes, Dictionary<BotAnimationTrack, int> oldIndexes) : base()
    {
        this.newIndexes = newIndexes;
        this.oldIndexes = oldIndexes;
    }
}
