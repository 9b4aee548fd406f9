/*
 * Wraps an animation track as tree view item data: it is a leaf that can be reordered, it matches
 * another item when both refer to the same track, and it selects the track itself.
 */
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class AnimationTrackCellTreeViewItemData : ITreeViewItemData
{
    public BotAnimationTrack track;

    public bool CanBeParent()
    {
        return false;
    }

    public bool IsEquivilent(ITreeViewItemData searchedForData)
    {
        return (searchedForData as AnimationTrackCellTreeViewItemData).track == track;
    }

    public AnimationTrackCellTreeViewItemData(BotAnimationTrack track)
    {
        this.track = track;
    }

    public ISelectable GetSelectable()
    {
        return track;
    }

    public bool CanReorder()
    {
        return true;
    }
}
