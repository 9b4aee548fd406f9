/*
 * Wraps one Part for a tree view and answers identity, parenting, reordering and selection
 * questions for its row. Equivalence depends on the target alone, and reordering is refused for
 * locked parts.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Stores the data for a cell in the hierarchy view.
/// </summary>
public class HierarchyCellItemData : ITreeViewItemData
{
    /// <summary>
    /// The <see cref="Part"/> that this cell represents.
    /// </summary>
    public Part target;

    public bool IsEquivilent(ITreeViewItemData searchedForData)
    {
        if(searchedForData is HierarchyCellItemData && (searchedForData as HierarchyCellItemData).target == target)
        {
            return true;
        }
        return false;
    }

    public bool CanBeParent()
    {
        return target.CanBeParent();
    }

    /// <summary>
    /// Always maps the part to the part selection set. A Motor, or an ArticulationJoint with a
    /// motorLink, also adds its own track from the selected animation clip to the track set when
    /// one exists, so callers get both the part and its track.
    /// </summary>
    public Dictionary<ISelectable, SelectionSet> GetSelectables()
    {
        Dictionary<ISelectable, SelectionSet> selectablesToReturn = new Dictionary<ISelectable, SelectionSet>();

        selectablesToReturn.Add(target, StudioSelectionManager.Instance.PartSelectionSet);

        if(target is Motor)
        {
            Motor motorTarget = target as Motor;
            BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(motorTarget);
            if (track != null)
            {
                selectablesToReturn.Add(track, StudioSelectionManager.Instance.AnimationTrackSelectionSet);
            }
        }
        else if(target is ArticulationJoint)
        {
            ArticulationJoint jointTarget = target as ArticulationJoint;
            if(jointTarget.motorLink != null)
            {
                BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(jointTarget);
                if (track != null)
                {
                    selectablesToReturn.Add(track, StudioSelectionManager.Instance.AnimationTrackSelectionSet);
                }
            }
        }

        return selectablesToReturn;
    }

    public ISelectable GetSelectable()
    {
        return target;
    }

    public bool CanReorder()
    {
        return !target.Locked;
    }


    public HierarchyCellItemData(Part target)
    {
        this.target = target;
    }
}
