/*
 * Tree-view data for one animation clip row: it cannot hold children, may be reordered, and
 * exposes no selectables, returning null and an empty dictionary.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class AnimationsCellDataItem : ITreeViewItemData
{
    public BotAnimationClip clip;

    public bool CanBeParent()
    {
        return false;
    }

    /// <summary>
    /// Two items match only when the other item is also of this type and holds the same clip
    /// reference; a null argument fails the type check and returns false.
    /// </summary>
    public bool IsEquivilent(ITreeViewItemData searchedForData)
    {
        if (searchedForData is AnimationsCellDataItem && (searchedForData as AnimationsCellDataItem).clip == clip)
        {
            return true;
        }

        return false;
    }

    public AnimationsCellDataItem(BotAnimationClip clip)
    {
        this.clip = clip;
    }

    public ISelectable GetSelectable()
    {
        return null;
    }

    public Dictionary<ISelectable, SelectionSet> GetSelectables()
    {
        return new Dictionary<ISelectable, SelectionSet>();
    }

    public bool CanReorder()
    {
        return true;
    }
}
