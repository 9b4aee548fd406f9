using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

/// <summary>
/// Inspector cell of a TargetPose part. While a pose is being set (editingInProgress), pose-eligible
/// jogs go into the unsaved pose, and deleting an animatable only drops it from the unsaved pose.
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

    public void HandleBeginEditClicked()
    {
        targetPose.StartSettingPose(true);
        editingInProgress = true;
        EventsManager.Instance.SendEvent(new UIEvent_BeginSetTargetPose(targetPose));
    }

    /// <summary>
    /// Saves the unsaved pose as one undo step holding the old and the new pose.
    /// </summary>
    public void HandleSaveClicked()
    {
        TargetPoseAnimatablePoseDataCommitedCommandState commandState = new TargetPoseAnimatablePoseDataCommitedCommandState(targetPose, targetPose.GetCurrentPose(false));
        commandState.newPose = targetPose.GetCurrentPose(true);
        StudioUndo.Instance.RegisterCommandState(commandState);
        EndEditing(true);
    }

    public void HandleDiscardClicked()
    {
        EndEditing(false);
    }

    private void EndEditing(bool save)
    {
        targetPose.EndSettingPose(save);
        editingInProgress = false;
        EventsManager.Instance.SendEvent(new UIEvent_EndSetTargetPose());
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (editingInProgress && baseEvent is UIEvent_PoseEligableJogBegan jogArgs)
        {
            Dictionary<IAnimatable, IAnimatableDriverTarget> targets = new Dictionary<IAnimatable, IAnimatableDriverTarget>();
            foreach (IAnimatableDriverTarget target in jogArgs.targets)
            {
                targets[target.GetAnimatableDriver().GetAnimatable()] = target;
            }
            targetPose.ProcessTargets(targets);
        }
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
