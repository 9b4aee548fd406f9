/*
 * Undoable edits to a target pose: changing one animatable's target while posing, committing a
 * whole set of targets, and removing animatables from the pose. Commands send jogs through Jogger
 * and notify the UI through EventsManager. The commit and restore paths also call ExpressPose
 * after the pose data changes. The base fixes the domain to Configure and defaults IsEquivilent to
 * false, while each subclass decides whether it changes the save state.
 */
namespace JalveVio.Bottango
{
    using System.Collections.Generic;
    using JalveVio.Core.Utility;
    using JalveVio.Core.Events;
    using JalveVio.Bottango.UI;
    using System.Linq;

    public abstract class PoseCommandState : ICommandState
    {
        public TargetPose targetPose;

        protected PoseCommandState(TargetPose targetPose)
        {
            this.targetPose = targetPose;
        }


        public CommandStateDomain GetDomain()
        {
            return CommandStateDomain.Configure;
        }

        public virtual bool IsEquivilent()
        {
            return false;
        }

        public abstract void Apply();
        public abstract bool EffectsSaveState();
        public abstract string GetName();
        public abstract void Revert();

    }

    /// <summary>
    /// Records one animatable being moved to a new target during posing. Its Apply and Revert send
    /// only jogs, events and, in one case, a removal, and it reports no save-state change.
    /// </summary>
    public class TargetPoseAnimatableModifiedCommandState : PoseCommandState
    {
        public IAnimatable animatable;
        public IAnimatableDriverTarget oldTarget;
        public IAnimatableDriverTarget newTarget;
        bool addedToTargetPoseThisCommand; // track if we actually need to remove this animatable from the pose (part of different command) or if being added to the targetPose wad the last command


        /// <summary>
        /// newTarget starts equal to oldTarget, so IsEquivilent is true until the caller assigns
        /// the target the animatable moved to.
        /// </summary>
        public TargetPoseAnimatableModifiedCommandState(TargetPose targetPose, IAnimatable animatable, IAnimatableDriverTarget oldTarget, bool addedToTargetPoseThisCommand)
            : base(targetPose)
        {
            this.animatable = animatable;
            this.oldTarget = oldTarget;
            this.newTarget = oldTarget;
            this.addedToTargetPoseThisCommand = addedToTargetPoseThisCommand;
        }

        /// <summary>
        /// Apply writes nothing into the target pose. It jogs to newTarget and announces that jog
        /// as a pose-eligible jog.
        /// </summary>
        public override void Apply()
        {
            Jogger.SendJog(new Jogger.JogParams(new List<IAnimatableDriverTarget>() { newTarget }));
            EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(new List<IAnimatableDriverTarget>() { newTarget }));
        }

        public override bool EffectsSaveState()
        {
            return false;
        }

        public override string GetName()
        {
            return "Target Pose Part Target Changed";
        }

        public override void Revert()
        {
            // If this command is what put the animatable into the pose, undo removes it again and
            // jogs it to its driver's home target. Otherwise the animatable stays in the pose and
            // only jogs back to oldTarget.
            if (addedToTargetPoseThisCommand)
            {
                targetPose.DeleteAnimatable(new List<IAnimatable>() { animatable }, true);
                EventsManager.Instance.SendEvent(new UIEvent_TargetPoseAnimatablesRemoved(targetPose, new List<IAnimatable> { animatable }));
                Jogger.SendJog(new Jogger.JogParams(new List<IAnimatableDriverTarget>() { animatable.GetAnimatableDriver().GetHomeTarget() }));
            }
            else
            {
                Jogger.SendJog(new Jogger.JogParams(new List<IAnimatableDriverTarget>() { oldTarget }));
                EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(new List<IAnimatableDriverTarget>() { oldTarget }));
            }
        }

        public override bool IsEquivilent()
        {
            return oldTarget == newTarget;
        }
    }

    /// <summary>
    /// Commits a full map of animatable targets to the pose. Apply and Revert run the same start,
    /// process, end sequence with newPose or oldPose, then send the commit event and call
    /// ExpressPose.
    /// </summary>
    public class TargetPoseAnimatablePoseDataCommitedCommandState : PoseCommandState
    {
        public Dictionary<IAnimatable, IAnimatableDriverTarget> oldPose;
        public Dictionary<IAnimatable, IAnimatableDriverTarget> newPose;


        /// <summary>
        /// Only oldPose is set here. newPose must be assigned by the caller before Apply runs.
        /// </summary>
        public TargetPoseAnimatablePoseDataCommitedCommandState(TargetPose targetPose,
                                                                Dictionary<IAnimatable, IAnimatableDriverTarget> oldPose)
            : base(targetPose)
        {
            this.oldPose = oldPose;
        }

        public override void Apply()
        {
            // ProcessTargets runs between StartSettingPose and EndSettingPose. The flags differ:
            // false on start and true on end.
            targetPose.StartSettingPose(false);
            targetPose.ProcessTargets(newPose);
            targetPose.EndSettingPose(true);
            EventsManager.Instance.SendEvent(new UIEvent_TargetPoseChangesCommited(targetPose));

            targetPose.ExpressPose();
        }

        public override bool EffectsSaveState()
        {
            return true;
        }

        public override string GetName()
        {
            return "Target Pose Changes Commited";
        }

        public override void Revert()
        {
            targetPose.StartSettingPose(false);
            targetPose.ProcessTargets(oldPose);
            targetPose.EndSettingPose(true);
            EventsManager.Instance.SendEvent(new UIEvent_TargetPoseChangesCommited(targetPose));

            targetPose.ExpressPose();
        }
    }

    /// <summary>
    /// Removes animatables from a pose, keeping each one's target alongside it so Revert can use
    /// them.
    /// </summary>
    public class TargetPoseAnimatableDeletedCommandState : PoseCommandState
    {
        public Dictionary<IAnimatable, IAnimatableDriverTarget> animatables;
        public bool deletedDuringEdit;


        public TargetPoseAnimatableDeletedCommandState(TargetPose targetPose,
                                                       Dictionary<IAnimatable, IAnimatableDriverTarget> animatables,
                                                       bool deletedDuringEdit)
            : base(targetPose)
        {
            this.animatables = animatables;
            this.deletedDuringEdit = deletedDuringEdit;
        }

        /// <summary>
        /// After deletion, every removed animatable is sent to its driver's home target in a single
        /// jog that carries all of them.
        /// </summary>
        public override void Apply()
        {
            targetPose.DeleteAnimatable(animatables.Keys.ToList(), deletedDuringEdit);
            EventsManager.Instance.SendEvent(new UIEvent_TargetPoseAnimatablesRemoved(targetPose, animatables.Keys.ToList()));
            List<IAnimatableDriverTarget> homeTargets = new List<IAnimatableDriverTarget>();
            foreach (IAnimatable animatable in animatables.Keys)
            {
                homeTargets.Add(animatable.GetAnimatableDriver().GetHomeTarget());
            }
            Jogger.SendJog(new Jogger.JogParams(homeTargets));
        }

        /// <summary>
        /// A removal made during an edit is reported as not changing the save state.
        /// </summary>
        public override bool EffectsSaveState()
        {
            return !deletedDuringEdit;
        }

        public override string GetName()
        {
            return "Target Pose Target Part Deleted";
        }

        public override void Revert()
        {
            // A removal made during an edit is undone by jogging back to the stored targets only,
            // without restoring the animatables into the pose. Otherwise they are restored with
            // their targets and the pose is expressed again.
            if (deletedDuringEdit)
            {
                Jogger.SendJog(new Jogger.JogParams(animatables.Values.ToList()));
                EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(animatables.Values.ToList()));
            }
            else
            {
                targetPose.RestoreAnimatables(animatables);
                EventsManager.Instance.SendEvent(new UIEvent_PoseAnimatablesRestored(animatables.Keys.ToList(), targetPose));
                targetPose.ExpressPose();
            }
        }
    }
}
