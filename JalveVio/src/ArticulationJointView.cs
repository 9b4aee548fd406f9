/*
 * Configure builds the joint's model, a sphere collider and the highlight renderers. After that
 * the view keeps its transform in step with the joint's driver: HandleJointExpressed and the axis
 * and offset events all go through ResetViewTransformToHomeTransform. That method turns the
 * driver's normalized movement into a rotation or a positional offset, then refreshes the gizmo.
 * GetDesiredGizmo chooses between the base gizmo and two lazily created offset gizmos, based on
 * the editor mode, the active tool and the target-pose flag that the begin and end target-pose
 * events toggle. Selection changes and centre-of-mass events decide whether the model shows the
 * joint's centre of mass.
 */
using System.Collections.Generic;
using System.Linq;
using RTG;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Scene view of an articulation joint. The view transform sits at the joint's home pose moved by
/// the current offset along the joint's axis, so the child parts follow the joint. In Animate mode,
/// or while a target pose is set, the handle jogs the joint instead of moving its home.
/// </summary>
public class ArticulationJointView : PartView
{
    /// <summary>
    /// Null when the joint model prefab has no ArticulationJointViewModel, so every use checks for
    /// it.
    /// </summary>
    private ArticulationJointViewModel viewModel;
    private SphereCollider sphereCollider;
    /// <summary>
    /// True between UIEvent_BeginSetTargetPose and UIEvent_EndSetTargetPose. It makes the offset
    /// gizmos available outside Animate mode and is copied into them on each request.
    /// </summary>
    private bool settingTargetPose = false;

    /// <summary>
    /// Each is created on first need and then reused. Each is also registered in
    /// gizmosToTransformGizmo and allCreatedGizmos.
    /// </summary>
    private Gizmo offsetMoveGizmo;
    private Gizmo offsetRotateGizmo;

    /// <summary>
    /// Null when part is not an ArticulationJoint, because of the "as" cast.
    /// </summary>
    private ArticulationJoint Joint => part as ArticulationJoint;

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        viewModel = Instantiate(partSerializationDepot.jointModelPrefab, modelParent.transform).GetComponent<ArticulationJointViewModel>();
        if (viewModel != null)
        {
            viewModel.Configure(Joint);
            viewModel.SetAxis(Joint.axis);
        }

        // The collider is added here rather than taken from the model, and it becomes the only
        // entry of partColliders. UpdateViewSize sets its radius.
        sphereCollider = gameObject.AddComponent<SphereCollider>();
        partColliders = new List<Collider>() { sphereCollider };

        // Collected after the model is instantiated, so renderers the model adds beneath this
        // object are included in the highlight.
        meshRenderers = GetComponentsInChildren<MeshRenderer>().ToList();
        highlight.SetRenderers(meshRenderers.ToArray());

        UpdateColor();
        UpdateViewSize();
    }

    public override float GetZoomScale()
    {
        // Only the x size is used, matching the single size field reported below.
        return part.Size.x;
    }

    public override int GetNumberOfSizeFields()
    {
        return 1;
    }

    public override bool CanBeSelectedWhileAnimating()
    {
        return true;
    }

    public override void UpdateViewSize()
    {
        base.UpdateViewSize();
        if (viewModel != null)
        {
            viewModel.UpdateSize(part.Size.x);
        }
        if (sphereCollider != null)
        {
            // The radius is a tenth of the size, so a size of 2 gives a radius of 0.2.
            sphereCollider.radius = 0.1f * part.Size.x;
        }
    }

    /// <summary>
    /// Home pose plus the offset of the driver's current movement.
    /// </summary>
    public override void ResetViewTransformToHomeTransform()
    {
        // With no MovementDriverTarget the movement stays 0, which places the joint at offsetMin.
        float movement = 0f;
        if (Joint.GetAnimatableDriver().GetCurrentTarget() is MovementDriverTarget target)
        {
            movement = target.targetMovement;
        }

        transform.localRotation = GetExpectedLocalRotationForMovement(movement);
        // Position restarts from home on every call, so offsets never accumulate. The offset is
        // turned by the home rotation, so a position joint slides along its own home-oriented
        // axis.
        transform.localPosition = part.HomeLocalPosition;
        if (IsPositionAxis(Joint.axis))
        {
            // Mathf.Lerp clamps movement to 0..1. For example, with offsetMin -1 and offsetMax 3,
            // a movement of 0.5 gives 1 and a movement of 1.5 gives 3.
            float offset = Mathf.Lerp(Joint.offsetMin, Joint.offsetMax, movement);
            transform.localPosition += part.HomeLocalRotation * (GetAxisVector(Joint.axis) * offset);
        }

        // Refreshing after the move keeps the active handle on the new pose.
        RefreshActiveGizmo();
    }

    /// <summary>
    /// Called by the joint's driver whenever it expresses a new target.
    /// </summary>
    public void HandleJointExpressed()
    {
        // Guards driver calls that arrive while part is null.
        if (part == null)
        {
            return;
        }
        ResetViewTransformToHomeTransform();
    }

    /// <summary>
    /// The local rotation the view has at a normalized movement: the home rotation turned by the
    /// offset (degrees) about the joint's axis. Position joints keep the home rotation.
    /// </summary>
    public Quaternion GetExpectedLocalRotationForMovement(float movement)
    {
        ArticulationJoint joint = Joint;
        if (IsPositionAxis(joint.axis))
        {
            return joint.HomeLocalRotation;
        }
        // For example, offsetMin -45, offsetMax 45 and movement 0.25 give -22.5 degrees. Because
        // the angle is applied after the home rotation, it turns about the joint's own local axis.
        float angle = Mathf.Lerp(joint.offsetMin, joint.offsetMax, movement);
        return joint.HomeLocalRotation * Quaternion.AngleAxis(angle, GetAxisVector(joint.axis));
    }

    private static bool IsPositionAxis(ArticulationJoint.AxisType axis)
    {
        return axis == ArticulationJoint.AxisType.PosX || axis == ArticulationJoint.AxisType.PosY || axis == ArticulationJoint.AxisType.PosZ;
    }

    private static Vector3 GetAxisVector(ArticulationJoint.AxisType axis)
    {
        switch (axis)
        {
            // Position and rotation axes of the same letter share one vector, and any other axis
            // (the Y pair) falls to up.
            case ArticulationJoint.AxisType.PosX:
            case ArticulationJoint.AxisType.RotX:
                return Vector3.right;
            case ArticulationJoint.AxisType.PosZ:
            case ArticulationJoint.AxisType.RotZ:
                return Vector3.forward;
            default:
                return Vector3.up;
        }
    }

    /// <summary>
    /// While animating or setting a target pose, the move tool (position joints) or rotate tool
    /// (rotation joints) gets a handle that jogs the joint through its offset range.
    /// </summary>
    protected override Gizmo GetDesiredGizmo()
    {
        // Outside Animate mode and target-pose editing, the base class chooses the gizmo.
        bool animating = EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate;
        if (!animating && !settingTargetPose)
        {
            return base.GetDesiredGizmo();
        }

        ToolsManager.Tool tool = ToolsManager.Instance.activeTool;
        bool positionJoint = IsPositionAxis(Joint.axis);
        if (positionJoint && tool == ToolsManager.Tool.Move)
        {
            if (offsetMoveGizmo == null)
            {
                offsetMoveGizmo = CreateOffsetGizmo(true);
            }
            return ConfigureOffsetGizmo(offsetMoveGizmo);
        }
        if (!positionJoint && tool == ToolsManager.Tool.Rotate)
        {
            if (offsetRotateGizmo == null)
            {
                offsetRotateGizmo = CreateOffsetGizmo(false);
            }
            return ConfigureOffsetGizmo(offsetRotateGizmo);
        }
        // A tool that does not match the joint's kind gives no handle, for example the rotate tool
        // on a position joint.
        return null;
    }

    private Gizmo CreateOffsetGizmo(bool move)
    {
        Gizmo gizmo = RTGizmosEngine.Get.CreateGizmo();
        if (move)
        {
            gizmo.AddBehaviour<MoveGizmo>();
        }
        else
        {
            gizmo.AddBehaviour<RotationGizmo>();
        }

        JointOffsetGizmo offsetGizmo = gizmo.AddBehaviour<JointOffsetGizmo>();
        offsetGizmo.joint = Joint;
        offsetGizmo.SetTargetObject(gameObject);
        offsetGizmo.SetTargetPivotObject(gameObject);
        offsetGizmo.SetTransformSpace(GizmoSpace.Local);
        // The gizmo works in local space with a single channel, so the move handle only changes
        // position and the rotate handle only changes rotation.
        offsetGizmo.SetTransformChannelFlags(move ? ObjectTransformGizmo.Channels.Position : ObjectTransformGizmo.Channels.Rotation);

        gizmo.SetEnabled(false);
        // Registering the gizmo in the map is what lets ConfigureOffsetGizmo look up its
        // JointOffsetGizmo later.
        gizmosToTransformGizmo.Add(gizmo, offsetGizmo);
        allCreatedGizmos.Add(gizmo);
        return gizmo;
    }

    /// <summary>
    /// The flag is pushed on every request because it can change after the gizmo was created.
    /// </summary>
    private Gizmo ConfigureOffsetGizmo(Gizmo gizmo)
    {
        (gizmosToTransformGizmo[gizmo] as JointOffsetGizmo).settingTargetPose = settingTargetPose;
        return gizmo;
    }

    public override void SetViewSelected()
    {
        base.SetViewSelected();
        // Re-evaluated on each selection change because the marker depends on isSelected.
        UpdateCenterOfMass();
    }

    public override void SetViewUnselected()
    {
        base.SetViewUnselected();
        UpdateCenterOfMass();
    }

    /// <summary>
    /// The centre-of-mass marker shows while a joint with its own (Advanced) physics configuration
    /// is selected.
    /// </summary>
    private void UpdateCenterOfMass()
    {
        if (viewModel == null)
        {
            return;
        }
        PhysicsChainNode node = Joint.associatedNode;
        if (isSelected && node != null && node.configuration != null)
        {
            viewModel.ShowCenterOfMass(node.configuration.CenterOfMass);
        }
        else
        {
            viewModel.HideCenterOfMass();
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        // Most cases match only events about this joint or its physics node; the target-pose
        // events apply to every joint view.
        switch (baseEvent)
        {
            case UIEvent_ArticulationJointAxisChanged axisChanged when axisChanged.joint == Joint:
                if (viewModel != null)
                {
                    viewModel.SetAxis(Joint.axis);
                }
                // Re-expressing after an axis change moves the view onto the new axis. ShowHandle
                // then re-picks the gizmo, since position and rotation joints use different tools.
                HandleJointExpressed();
                if (isSelected)
                {
                    ShowHandle();
                }
                break;
            case UIEvent_PreviewArticulationJointAxis preview when preview.joint == Joint:
                if (viewModel != null)
                {
                    viewModel.ShowHint();
                }
                break;
            case UIEvent_JointOffsetsChanged offsetsChanged when offsetsChanged.joint == Joint:
                HandleJointExpressed();
                break;
            case UIEvent_PhysicsNodesCenterOfMassUpdated comUpdated when comUpdated.node == Joint.associatedNode:
                UpdateCenterOfMass();
                break;
            case UIEvent_BeginSetTargetPose _:
                // A selected joint refreshes its handle at once, so the offset gizmo appears or
                // goes away immediately.
                settingTargetPose = true;
                if (isSelected)
                {
                    ShowHandle();
                }
                break;
            case UIEvent_EndSetTargetPose _:
                settingTargetPose = false;
                if (isSelected)
                {
                    ShowHandle();
                }
                break;
        }
    }
}
