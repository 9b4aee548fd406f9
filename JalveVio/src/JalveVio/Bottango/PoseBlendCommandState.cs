/*
 * Undoable edits to a pose blend: adding and removing its target poses, moving one weight point,
 * and switching between one and two blend dimensions. Each command writes the pose blend's state
 * and sends UI events so views follow. The poses and dimensions commands also re-initialize the
 * blended pose from the driver's current target. The abstract base fixes the domain to Configure,
 * marks every command as changing the save state, and defaults IsEquivilent to false.
 */
namespace JalveVio.Bottango
{
    using System.Collections.Generic;
    using JalveVio.Core.Utility;
    using UnityEngine;
    using JalveVio.Core.Events;
    using JalveVio.Bottango.UI;
    using static PoseBlend;

    public abstract class PoseBlendCommandState : ICommandState
    {
        public PoseBlend poseBlend;

        public bool EffectsSaveState()
        {
            return true;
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
        public abstract string GetName();
        public abstract void Revert();
    }

    public class PoseBlendPosesChangedCommandState : PoseBlendCommandState
    {
        /// <summary>
        /// Each weight point is paired with an int that is passed to RestoreTargetPoses and to the
        /// added event. Added and removed poses are kept in separate maps so that Apply and Revert
        /// simply swap their roles.
        /// </summary>
        public Dictionary<PoseBlendWeightPoint, int> addedPoses;
        public Dictionary<PoseBlendWeightPoint, int> removedPoses;

        public PoseBlendPosesChangedCommandState(PoseBlend poseBlend, Dictionary<PoseBlendWeightPoint, int> addedPoses, Dictionary<PoseBlendWeightPoint, int> removedPoses)
        {
            this.poseBlend = poseBlend;
            this.addedPoses = addedPoses;
            this.removedPoses= removedPoses;
        }

        /// <summary>
        /// Apply restores the added poses first, announcing each with its own event, and then
        /// deletes the removed ones as one batch.
        /// </summary>
        public override void Apply()
        {
            poseBlend.RestoreTargetPoses(addedPoses);
            foreach (var point in addedPoses.Keys)
            {
                EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseAdded(poseBlend, point, addedPoses[point]));
            }

            // Three parallel lists are gathered from the removed points. Their target poses go to
            // DeletePoses, the points themselves go into a single removed event, and the same
            // points as selectables are deregistered from the blend target selection set.
            var removeTargetPoseList = new List<TargetPose>();
            var removedWeightPointsList = new List<PoseBlendWeightPoint>();
            List<ISelectable> removedSelectables = new List<ISelectable>();
            foreach (var point in removedPoses.Keys)
            {
                removeTargetPoseList.Add(point.targetPose);
                removedWeightPointsList.Add(point);
                removedSelectables.Add(point as ISelectable);
            }

            poseBlend.DeletePoses(removeTargetPoseList);
            StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectables(removedSelectables);

            EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseRemoved(poseBlend, removedWeightPointsList));

            // Re-initializes the pose from the driver's current target after both the additions
            // and the removals have been made.
            poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
        }

        public override string GetName()
        {
            return "Pose Blend Target Poses Changed";
        }

        /// <summary>
        /// Mirrors Apply with the two maps exchanged: the removed poses come back, and the added
        /// ones are deleted and deregistered.
        /// </summary>
        public override void Revert()
        {
            poseBlend.RestoreTargetPoses(removedPoses);
            foreach (var point in removedPoses.Keys)
            {
                EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseAdded(poseBlend, point, removedPoses[point]));
            }

            var removeTargetPoseList = new List<TargetPose>();
            var removedWeightPointsList = new List<PoseBlendWeightPoint>();
            List<ISelectable> removedSelectables = new List<ISelectable>();
            foreach (var point in addedPoses.Keys)
            {
                removeTargetPoseList.Add(point.targetPose);
                removedWeightPointsList.Add(point);
                removedSelectables.Add(point as ISelectable);
            }

            poseBlend.DeletePoses(removeTargetPoseList);
            StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectables(removedSelectables);
            EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseRemoved(poseBlend, removedWeightPointsList));
            poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
        }

        /// <summary>
        /// The command is empty only when both maps are empty. For example, one added pose and zero
        /// removed gives a count of 1, which makes it a real change.
        /// </summary>
        public override bool IsEquivilent()
        {
            return addedPoses.Count == 0 && removedPoses.Count == 0;
        }
    }


    public class PoseBlendWeightPointModifiedCommandState : PoseBlendCommandState
    {
        public PoseBlendWeightPoint weightPoint;
        public Vector3 oldPosition;
        public Vector3 newPosition;

        /// <summary>
        /// newPosition starts equal to oldPosition, so the command counts as empty until the caller
        /// sets the final position.
        /// </summary>
        public PoseBlendWeightPointModifiedCommandState(PoseBlend poseBlend, PoseBlendWeightPoint weightPoint, Vector3 oldPosition)
        {
            this.poseBlend = poseBlend;
            this.weightPoint = weightPoint;
            this.oldPosition = oldPosition;
            this.newPosition = oldPosition;
        }

        public override void Apply()
        {
            // Only this point's position is written. The event carries a one-item list naming just
            // this point.
            weightPoint.position = newPosition;
            EventsManager.Instance.SendEvent(new UIEvent_PoseBlendWeightPointChanged(poseBlend, new List<PoseBlendWeightPoint>{ weightPoint }));
        }

        public override string GetName()
        {
            return "Pose Blend Target Pose Position Changed";
        }

        public override void Revert()
        {
            weightPoint.position = oldPosition;
            EventsManager.Instance.SendEvent(new UIEvent_PoseBlendWeightPointChanged(poseBlend, new List<PoseBlendWeightPoint>{ weightPoint }));
        }

        public override bool IsEquivilent()
        {
            return oldPosition == newPosition;
        }
    }

    public class PoseBlendDimensionsChangedCommandState : PoseBlendCommandState
    {
        /// <summary>
        /// Only the new setting is stored; there is no field for the previous one.
        /// </summary>
        public BlendDimensions newDimensions;

        public PoseBlendDimensionsChangedCommandState(PoseBlend poseBlend, BlendDimensions newDimensions)
        {
            this.poseBlend = poseBlend;
            this.newDimensions = newDimensions;
        }

        /// <summary>
        /// The dimensions event is sent before the pose is re-initialized under the new setting.
        /// </summary>
        public override void Apply()
        {
            poseBlend.blendDimensions = newDimensions;
            EventsManager.Instance.SendEvent(new UIEvent_PoseBlendChangedDimensions(poseBlend));
            poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
        }

        public override string GetName()
        {
            return "Pose Blend Dimensions Changed";
        }

        /// <summary>
        /// Revert reads no stored old value. It sets TwoDimension unless newDimensions is
        /// TwoDimension, in which case it sets OneDimension. For example, newDimensions
        /// TwoDimension reverts to OneDimension, and any other value reverts to TwoDimension.
        /// </summary>
        public override void Revert()
        {
            poseBlend.blendDimensions = newDimensions == BlendDimensions.TwoDimension ? BlendDimensions.OneDimension : BlendDimensions.TwoDimension;
            EventsManager.Instance.SendEvent(new UIEvent_PoseBlendChangedDimensions(poseBlend));
            poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
        }
    }
}
