using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Core.Events;
using BotTangoSerial;

/// <summary>
/// Joint created ICommandState, for undoing/redoing the creation of a joint.  Will revert and 
/// apply any associated animations under the new link.  Stores the replacedJointLink if it is not null.
/// </summary>
public class MotorJointLinkCreatedCommandState : JointCommandState
{
    /// <summary>
    /// Null when the link filled an empty slot; Revert then sends a deleted event instead of
    /// re-registering anything.
    /// </summary>
    public MotorJointLink replacedJointLink;
    public MotorJointLink newJointLink;
    /// <summary>
    /// Tracks whose animatable Apply switches from the motor to the joint and Revert switches back
    /// to the motor.
    /// </summary>
    public List<BotAnimationTrack> convertedTracks = new List<BotAnimationTrack>();

    /// <summary>
    /// Creates a new MotorJointLinkCreatedCommandState
    /// </summary>
    /// <param name="newLink">The newly created MotorJointLink</param>
    /// <param name="convertedTracks">A list of BotAnimationTracks that would have to be converted to fit the new link</param>
    /// <param name="replacedLink">The replaced MotorJointLink between the joint and motor.  Null if no MotorJointLink was replaced.</param>
    public MotorJointLinkCreatedCommandState(MotorJointLink newLink, List<BotAnimationTrack> convertedTracks, MotorJointLink replacedLink = null)
    {
        newJointLink = newLink;
        replacedJointLink = replacedLink;
        this.convertedTracks = convertedTracks;
    }

    /// <summary>
    /// Reverts the creation of the MotorJointLink and restores the replacedJointLink if it was provided.
    /// </summary>
    public override void Revert()
    {
        // Deregister the new link before re-registering the replaced one, so the joint and motor
        // never hold both links at once.
        newJointLink.DeregisterWithJointAndMotor();

        if (replacedJointLink != null)
        {
            replacedJointLink.RegisterWithJointAndMotor();
            EventsManager.Instance.SendEvent(new UIEvent_JointMotorLinkChanged(replacedJointLink));
        }
        else
        {
            EventsManager.Instance.SendEvent(new UIEvent_JointMotorLinkDeleted(newJointLink.motor, newJointLink.articulationJoint));
        }

        //and any track conversions
        foreach(var track in convertedTracks)
        {
            // Undo hands each converted track back to the motor, the animatable it held before the
            // link existed.
            track.animatable = newJointLink.motor;
        }
    }

    /// <summary>
    /// Applies the new MotorJointLink and deregisters the replacedJointLink is it is not null.
    /// </summary>
    public override void Apply()
    {
        if (replacedJointLink != null)
        {
            // The old link must leave the joint and motor before the new one registers in its
            // place.
            replacedJointLink.DeregisterWithJointAndMotor();
        }

        newJointLink.RegisterWithJointAndMotor();
        EventsManager.Instance.SendEvent(new UIEvent_JointMotorLinkChanged(newJointLink));

        //apply any conversions
        foreach (var track in convertedTracks)
        {
            // Redo moves each converted track onto the joint, so its animation now drives the
            // articulation through the link.
            track.animatable = newJointLink.articulationJoint;
        }
    }

    /// <summary>
    /// The name of the MotorJointLink for display, always "Joint Created"
    /// </summary>
    /// <returns>The name of the MotorJointLink for display, always "Joint Created"</returns>
    public override string GetName()
    {
        return "Joint Created";
    }
}

/// <summary>
/// Joint removed ICommandState, for undoing/redoing the deletion of a joint.
/// </summary>
public class MotorJointLinkRemovedCommandState : JointCommandState
{
    public MotorJointLink jointLink;

    public MotorJointLinkRemovedCommandState(MotorJointLink jointLink)
    {
        this.jointLink = jointLink;
    }

    public override void Revert()
    {
        // Undoing a removal re-registers the same link object, so anything still referencing it
        // sees it live again.
        jointLink.RegisterWithJointAndMotor();
        EventsManager.Instance.SendEvent(new UIEvent_JointMotorLinkChanged(jointLink));
    }

    public override void Apply()
    {
        jointLink.DeregisterWithJointAndMotor();
        EventsManager.Instance.SendEvent(new UIEvent_JointMotorLinkDeleted(jointLink.motor, jointLink.articulationJoint));
    }

    public override string GetName()
    {
        return "Joint Removed";
    }
}

/// <summary>
/// Joint axis changed ICommandState, for undoing/redoing changing the axis of a joint.
/// </summary>
public class JointAxisChangedCommandState : JointCommandState
{
    public ArticulationJoint.AxisType oldAxis;
    public ArticulationJoint.AxisType newAxis;

    public override void Apply()
    {
        articulationJoint.axis = newAxis;
        EventsManager.Instance.SendEvent(new UIEvent_ArticulationJointAxisChanged(articulationJoint));
    }

    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public override bool IsEquivilent()
    {
        return oldAxis == newAxis;
    }

    public override void Revert()
    {
        articulationJoint.axis = oldAxis;
        EventsManager.Instance.SendEvent(new UIEvent_ArticulationJointAxisChanged(articulationJoint));
    }

    public override string GetName()
    {
        return "Joint Axis";
    }

    /// <summary>
    /// Only the old axis is captured here; newAxis must be set by the caller before the state is
    /// compared or applied.
    /// </summary>
    public JointAxisChangedCommandState(ArticulationJoint target)
    {
        articulationJoint = target;
        oldAxis = articulationJoint.axis;
    }
}

/// <summary>
/// Joint offset changed ICommandState, for undoing/redoing changing the offset of a joint.
/// </summary>
public class JointOffsetChangedCommandState : JointCommandState
{
    public float newValue;
    public float oldValue;
    public ArticulationJoint.OffsetType offsetChanged;

    public override void Apply()
    {
        articulationJoint.ModifyOffset(newValue, offsetChanged);
        EventsManager.Instance.SendEvent(new UIEvent_JointOffsetsChanged(articulationJoint));
    }

    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public override bool IsEquivilent()
    {
        // Approximate comparison, so float noise from a drag that ends where it began counts as no
        // change.
        if (!Mathf.Approximately(newValue, oldValue))
        {
            return false;
        }
        return true;
    }

    public override void Revert()
    {
        articulationJoint.ModifyOffset(oldValue, offsetChanged);
        EventsManager.Instance.SendEvent(new UIEvent_JointOffsetsChanged(articulationJoint));
    }

    public override string GetName()
    {
        return "Joint Offset";
    }

    public JointOffsetChangedCommandState(ArticulationJoint target, float oldValue, float newValue, ArticulationJoint.OffsetType offsetChanged)
    {
        articulationJoint = target;
        this.oldValue = oldValue;
        this.newValue = newValue;
        this.offsetChanged = offsetChanged;
    }

    /// <summary>
    /// This overload leaves newValue at 0 until the caller sets it, so set it before calling
    /// IsEquivilent or Apply.
    /// </summary>
    public JointOffsetChangedCommandState(ArticulationJoint target, float oldValue, ArticulationJoint.OffsetType offsetChanged)
    {
        this.oldValue = oldValue;
        articulationJoint = target;
        this.offsetChanged = offsetChanged;
    }

}

/// <summary>
/// Holds no old strategy; Revert assumes exactly two strategies and flips to whichever one
/// newStrategy is not.
/// </summary>
public class JointConflictResoltionChanged : JointCommandState
{

    public MotorJointLink.ConflictResolutionStrategy newStrategy;

    public JointConflictResoltionChanged(ArticulationJoint joint, MotorJointLink.ConflictResolutionStrategy newStrategy)
    {
        this.articulationJoint = joint;
        this.newStrategy = newStrategy;
    }

    public override void Apply()
    {
        articulationJoint.motorLink.conflictResolutionStrategy = newStrategy;
        EventsManager.Instance.SendEvent(new UIEvent_MotorLinkConflictResolutionStrategyChanged(articulationJoint.motorLink));
    }

    public override void Revert()
    {
        // Undo sets the opposite of newStrategy, e.g. a change to UseMotorHome reverts to
        // UsePrimaryJointHome.
        articulationJoint.motorLink.conflictResolutionStrategy = newStrategy == MotorJointLink.ConflictResolutionStrategy.UseMotorHome ? MotorJointLink.ConflictResolutionStrategy.UsePrimaryJointHome : MotorJointLink.ConflictResolutionStrategy.UseMotorHome;
        EventsManager.Instance.SendEvent(new UIEvent_MotorLinkConflictResolutionStrategyChanged(articulationJoint.motorLink));
    }

    public override string GetName()
    {
        return "Joint Home Conflict Resolution";
    }
}
