/*
 * Two transform gizmos that turn drags into edits of the rig. JointOffsetGizmo turns a drag on an
 * articulation joint into a jog to a new 0 to 1 movement value in Animate mode or while
 * settingTargetPose is set; in other modes it changes the joint's offsets and sends an
 * offsets-changed event. When the joint belongs to an anim-locked IK chain with no error, drag
 * begin stops that chain's IK equivalent from syncing with parts and restricts the dragged joint.
 * Each drag step then re-solves and also jogs the chain's other joints, and drag end restores
 * syncing and the joint's full limits. PartTransformGizmo writes moved, rotated or scaled
 * transforms back into each part's home local position, rotation and size. With child lock active
 * it puts child parts back at their earlier world poses.
 */
using BotTangoSerial;
using RTG;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// extends the Gizmo system to allow for modifying joint offsets and Logical configs.
/// </summary>
public class JointOffsetGizmo : ObjectTransformGizmo
{
    /// <summary>
    /// When true, drags jog the joint as in Animate mode whatever the mode is, and send pose events
    /// instead of keyframe events.
    /// </summary>
    public bool settingTargetPose = false;
    /// <summary>
    /// Which offset RotateObject changes when the drag edits offsets instead of jogging.
    /// </summary>
    public ArticulationJoint.OffsetType offsetToModify;
    public ArticulationJoint joint;

    /// <summary>
    /// Set on drag begin for the dragged joint; it is not cleared at drag end.
    /// </summary>
    private IKJointEquivilent iKJointEquivilent;
    /// <summary>
    /// Non-null only between a drag begin that found a matching IK chain and the next drag end.
    /// </summary>
    private IKChain draggedChain = null;

    public override void OnGizmoDragBegin(int handleId)
    {
        base.OnGizmoDragBegin(handleId);

        // Only the first matching chain is used because of the break below.
        foreach(IKChain chain in PartDepot.Instance.GetParts<IKChain>())
        {
            if(chain.animLocked && chain.cachedErrorState == IKChain.ErrorState.None && chain.GetAllJointsFromRootToTip().Contains(joint))
            {
                IKEquivilent ikEq = IKManager.Instance.GetIKEquivilent(chain);
                // Syncing with parts stays off for the whole drag and is turned back on in
                // OnGizmoDragEnd.
                ikEq.SetSyncronizeWithParts(false);
                draggedChain = chain;
                iKJointEquivilent = ikEq.GetJointEquivilentForJoint(joint);
                // Restricts the dragged joint's IK limits to its current target movement before
                // the first solve.
                iKJointEquivilent.RestrictLimitsToMovement((joint.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement);
                ikEq.UpdateSolver();
                break;
            }
        }
    }

    public override void OnGizmoDragEnd(int handleId)
    {
        base.OnGizmoDragEnd(handleId);

        if (draggedChain != null)
        {
            IKManager.Instance.GetIKEquivilent(draggedChain).SetSyncronizeWithParts(true);
            draggedChain = null;
        }

        if(iKJointEquivilent != null)
        {
            // Returns the joint's IK limits to its full offset range once the drag is over.
            iKJointEquivilent.SetLimitsToOffsetRange();
        }
    }

    protected override void MoveObject(GameObject gameObject, Vector3 moveVector)
    {
        Part part = PartDepot.Instance.GetPart(gameObject);
        if (part is ArticulationJoint)
        {
            ArticulationJoint ajPart = part as ArticulationJoint;

            // The drag distance is relative, so it is negated for negative-axis sliders and then
            // added to the offset for the current movement to get an absolute target offset.
            float targetOffset = Gizmo.DragInfo.RelativeUnrotatedOffset;
            if (Gizmo.DragHandleId == GizmoHandleId.NXSlider || Gizmo.DragHandleId == GizmoHandleId.NYSlider || Gizmo.DragHandleId == GizmoHandleId.NZSlider)
            {
                targetOffset = targetOffset * -1;
            }
            targetOffset = targetOffset + (ajPart.GetAnimatableDriver() as ArticulationJointAnimatableDriver).GetOffsetForCurrentMovement();

            if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate ||
                settingTargetPose)
            {
                // Maps the offset into 0..1 over the joint's range; with offsetMin -10, offsetMax
                // 30 and target 15, the result is 25/40 = 0.625.
                float modifyPercentage = Mathf.InverseLerp(ajPart.offsetMin, ajPart.offsetMax, targetOffset);
                // No jog or event is sent when the new value is approximately the joint's current
                // target.
                if (!Mathf.Approximately(modifyPercentage, (ajPart.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement))
                {
                    List<IAnimatableDriverTarget> animatableDriverTargets = new List<IAnimatableDriverTarget>();
                    IAnimatableDriverTarget primaryTarget = (ajPart.GetAnimatableDriver() as ArticulationJointAnimatableDriver).GetJogDriverTargetForMovement(modifyPercentage);
                    animatableDriverTargets.Add(primaryTarget);
                    if (draggedChain != null)
                    {
                        // The solver is re-run with the dragged joint restricted to the new value,
                        // then the other joints' solved movements are added as jog targets.
                        iKJointEquivilent.RestrictLimitsToMovement(modifyPercentage);
                        IKManager.Instance.GetIKEquivilent(draggedChain).UpdateSolver();

                        animatableDriverTargets.AddRange(GetIKInfluencedTargets());
                    }

                    Jogger.JogParams jogParams = new Jogger.JogParams(animatableDriverTargets);
                    jogParams.curved = false;
                    // Jogs are instant when no controller is online.
                    jogParams.instant = !IsOnline();

                    Jogger.SendJog(jogParams);

                    if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(animatableDriverTargets));
                    }
                    else if (settingTargetPose)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(animatableDriverTargets));
                    }
                }
            }
            else
            {
                // Outside Animate mode and pose setting, a move only reports that the joint's
                // offsets changed.
                EventsManager.Instance.SendEvent(new UIEvent_JointOffsetsChanged(ajPart));
            }
        }
    }

    protected override void RotateObject(GameObject gameObject, Quaternion rotation, Vector3 rotationPivot)
    {
        Part part = PartDepot.Instance.GetPart(gameObject);
        if (part is ArticulationJoint)
        {
            ArticulationJoint ajPart = part as ArticulationJoint;
            float targetOffset = Gizmo.DragInfo.RelativeUnrotatedRotation;
            // Rotation about Y is negated before it is added to the current offset.
            if (ajPart.axis == ArticulationJoint.AxisType.RotY)
            {
                targetOffset = targetOffset * -1;
            }
            targetOffset = targetOffset + (ajPart.GetAnimatableDriver() as ArticulationJointAnimatableDriver).GetOffsetForCurrentMovement();

            if(EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate ||
                settingTargetPose)
            {
                float modifyPercentage = Mathf.InverseLerp(ajPart.offsetMin, ajPart.offsetMax, targetOffset);
                // Keeps the value within 0..1 before comparing and jogging.
                if (modifyPercentage > 1)
                {
                    modifyPercentage = 1;
                }
                if (modifyPercentage < 0)
                {
                    modifyPercentage = 0;
                }

                List<IAnimatableDriverTarget> animatableDriverTargets = new List<IAnimatableDriverTarget>();
                IAnimatableDriverTarget primaryTarget = null;

                // Unlike MoveObject, the IK targets are still gathered when the dragged joint
                // itself has not changed, and a jog is sent if any target remains.
                if (!Mathf.Approximately(modifyPercentage, (ajPart.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement))
                {
                    primaryTarget = (ajPart.GetAnimatableDriver() as ArticulationJointAnimatableDriver).GetJogDriverTargetForMovement(modifyPercentage);
                    animatableDriverTargets.Add(primaryTarget);
                }
                if (draggedChain != null)
                {
                    iKJointEquivilent.RestrictLimitsToMovement(modifyPercentage);
                    IKManager.Instance.GetIKEquivilent(draggedChain).UpdateSolver();

                    animatableDriverTargets.AddRange(GetIKInfluencedTargets());
                }

                if (animatableDriverTargets.Count > 0)
                {
                    Jogger.JogParams jogParams = new Jogger.JogParams(animatableDriverTargets);
                    jogParams.curved = false;
                    jogParams.instant = !IsOnline();
                    if(primaryTarget != null)
                    {
                        // A duration override of 0 is given to the dragged joint's own target.
                        jogParams.targetDurationOverrides.Add(primaryTarget, 0);
                    }

                    Jogger.SendJog(jogParams);

                    if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(animatableDriverTargets));
                    }
                    else if(settingTargetPose)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(animatableDriverTargets));
                    }
                }
            }
            else
            {
                ajPart.ModifyOffset(targetOffset, offsetToModify);
                EventsManager.Instance.SendEvent(new UIEvent_JointOffsetsChanged(ajPart));
            }
        }
    }


    public override bool OnGizmoCanBeginDrag(int handleId)
    {
        // The handle id is ignored; the base class's drag flag decides.
        return _canBeginDrag;
    }

    private bool IsOnline()
    {
        // True if any controller is connected, waiting for or timed out on its handshake, or
        // resetting; with no controllers it stays false.
        bool online = false;
        foreach (SerialController controller in SerialCommsManager.Instance.GetAllControllers())
        {
            SerialControllerStatus status = SerialCommsManager.Instance.controllerMetaData[controller].Status;
            if (status == SerialControllerStatus.Connected || status == SerialControllerStatus.WaitingForHandshake ||
                status == SerialControllerStatus.HandshakeTimedOut || status == SerialControllerStatus.Resetting)
            {
                online = true;
            }
        }
        return online;
    }

    /// <summary>
    /// SHOULD BE CALLED WITH DRAG ALREADY APPLIED
    /// </summary>
    /// <returns></returns>
    private List<IAnimatableDriverTarget> GetIKInfluencedTargets()
    {
        List<IAnimatableDriverTarget> result = new List<IAnimatableDriverTarget>();

        // Reads each other chain joint's movement from the solver and jogs only the joints whose
        // movement differs from their current target; the dragged joint is skipped because the
        // caller adds it.
        IKEquivilent ikEq = IKManager.Instance.GetIKEquivilent(draggedChain);

        foreach (ArticulationJoint joint in draggedChain.GetAllJointsFromRootToTip())
        {
            if(joint == this.joint)
            {
                continue;
            }
            float movement = ikEq.GetJointEquivilentForJoint(joint).GetTargetMovementForJoint();
            if(!Mathf.Approximately(movement, (joint.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement))
            {
                result.Add((joint.GetAnimatableDriver() as ArticulationJointAnimatableDriver).GetJogDriverTargetForMovement(movement));
            }
        }

        return result;
    }
}

/// <summary>
/// extends the Gizmo system to allow for moving abstraction Parts.
/// </summary>
public class PartTransformGizmo : ObjectTransformGizmo
{

    protected override void MoveObject(GameObject gameObject, Vector3 moveVector)
    {
        Part part = PartDepot.Instance.GetPart(gameObject);

        // IK chains that have a tip point are not moved by this gizmo.
        if (part is IKChain && (part as IKChain).TipPoint != null)
        {
            return;
        }

        // A locked part stops the move before any transform changes and tells its view an edit was
        // attempted.
        if (part.Locked)
        {
            part.partView.HandleLockedEditAttempted();
            return;
        }

        List<Vector3> childPositions = new List<Vector3>();
        List<Quaternion> childRotations = new List<Quaternion>();
        List<Part> allChildren = PartDepot.Instance.GetAllChildParts(part);

        // With child lock, every descendant's world pose is saved before the move, and one locked
        // descendant cancels the whole move.
        if (ToolsManager.Instance.childLockActive)
        {
            foreach (Part child in allChildren)
            {
                if (child.Locked)
                {
                    part.partView.HandleLockedEditAttempted();
                    return;
                }
                childPositions.Add(child.partView.transform.position);
                childRotations.Add(child.partView.transform.rotation);
            }
        }

        // The base move shifts the part's transform, and children under it in the hierarchy move
        // with it.
        base.MoveObject(gameObject, moveVector);

        if (part != null)
        {
            Vector3 oldPosition = part.HomeLocalPosition;
            // Home values are taken from the view transform after the move; the rotation passed as
            // the old one is the current rotation.
            part.HomeLocalPosition = part.partView.transform.localPosition;
            part.HomeLocalRotation = part.partView.transform.localRotation;
            EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(part, part.HomeLocalRotation, oldPosition));
        }

        if (ToolsManager.Instance.childLockActive)
        {
            // Each child is put back at its saved world pose, so it stays in place while the
            // parent moves, and its home values are recomputed relative to the moved parent; the
            // saved lists line up with allChildren by index.
            for (int i = 0; i < allChildren.Count; i++)
            {
                Vector3 positionOld = allChildren[i].HomeLocalPosition;
                Quaternion rotationOld = allChildren[i].HomeLocalRotation;
                allChildren[i].partView.transform.position = childPositions[i];
                allChildren[i].partView.transform.rotation = childRotations[i];
                allChildren[i].HomeLocalPosition = allChildren[i].partView.transform.localPosition;
                allChildren[i].HomeLocalRotation = allChildren[i].partView.transform.localRotation;
                EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(allChildren[i], rotationOld, positionOld));
            }
        }
    }

    protected override void RotateObject(GameObject gameObject, Quaternion rotation, Vector3 rotationPivot)
    {
        Part part = PartDepot.Instance.GetPart(gameObject);

        if (part.Locked)
        {
            part.partView.HandleLockedEditAttempted();
            return;
        }

        if (part is IKChain && StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() == null)
        {//can't modify IK Chains without first selecting them directly. Otherwise it's a hidden Root node.
            return;
        }

        // Same child-lock capture as MoveObject, without the locked-child check.
        List<Vector3> childPositions = new List<Vector3>();
        List<Quaternion> childRotations = new List<Quaternion>();
        List<Part> allChildren = PartDepot.Instance.GetAllChildParts(part);

        if (ToolsManager.Instance.childLockActive)
        {
            foreach (Part child in allChildren)
            {
                childPositions.Add(child.partView.transform.position);
                childRotations.Add(child.partView.transform.rotation);
            }
        }

        base.RotateObject(gameObject, rotation, rotationPivot);

        if (part != null)
        {
            Vector3 oldPosition = part.HomeLocalPosition;
            // Old position and rotation are saved before being overwritten so the event carries
            // both old values.
            Quaternion oldRotation = part.HomeLocalRotation;
            part.HomeLocalPosition = part.partView.transform.localPosition;
            part.HomeLocalRotation = part.partView.transform.localRotation;
            EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(part, oldRotation, oldPosition));
        }

        if (ToolsManager.Instance.childLockActive)
        {
            for (int i = 0; i < allChildren.Count; i++)
            {
                Vector3 positionOld = allChildren[i].HomeLocalPosition;
                Quaternion rotationOld = allChildren[i].HomeLocalRotation;
                allChildren[i].partView.transform.position = childPositions[i];
                allChildren[i].partView.transform.rotation = childRotations[i];
                allChildren[i].HomeLocalPosition = allChildren[i].partView.transform.localPosition;
                allChildren[i].HomeLocalRotation = allChildren[i].partView.transform.localRotation;
                EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(allChildren[i], rotationOld, positionOld));
            }
        }
    }

    protected override void ScaleObject(GameObject gameObject, Vector3 scaleFactor, Vector3 scalePivot)
    {
        Part part = PartDepot.Instance.GetPart(gameObject);
        if (part != null)
        {
            Vector3 oldPosition = part.HomeLocalPosition;
            Quaternion oldRotation = part.HomeLocalRotation;
            // Scaling moves the transform as if scaled about the pivot and multiplies Size per
            // axis, e.g. Size (2,1,1) with factor (1.5,1,1) becomes (3,1,1); child lock is not
            // applied here.
            part.partView.transform.MoveAsIfScaled(scaleFactor, scalePivot);
            part.HomeLocalPosition = part.partView.transform.localPosition;
            part.HomeLocalRotation = part.partView.transform.localRotation;
            part.Size = Vector3.Scale(part.Size, scaleFactor);
            EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(part, oldRotation, oldPosition));
        }
    }


    public override bool OnGizmoCanBeginDrag(int handleId)
    {
        // As in JointOffsetGizmo, the base class's drag flag decides and the handle id is ignored.
        return _canBeginDrag;
    }
}
