using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;

/// <summary>
/// Inspector cell of a TargetPose part. While a pose is being set (editingInProgress), deleting an
/// animatable only drops it from the unsaved pose.
/// </summary>
public class TargetPoseCell : BaseMenu
{
    public TargetPose targetPose;
    public bool editingInProgress;

    public void Configure(TargetPose targetPose)
    {
        base.Configure();
        this.targetPose = targetPose;
    }

    /// <summary>
    /// Removes the animatables from the pose as one undo step that keeps their targets.
    /// </summary>
    public void DeleteAnimatable(List<IAnimatable> animatables)
    {
        Dictionary<IAnimatable, IAnimatableDriverTarget> removed = new Dictionary<IAnimatable, IAnimatableDriverTarget>();
        foreach (IAnimatable animatable in animatables)
        {
            removed[animatable] = targetPose.GetTargetForAnimatable(animatable, editingInProgress);
        }
        TargetPoseAnimatableDeletedCommandState commandState = new TargetPoseAnimatableDeletedCommandState(targetPose, removed, editingInProgress);
        commandState.Apply();
        StudioUndo.Instance.RegisterCommandState(commandState);
    }
}
