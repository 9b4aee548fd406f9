/*
 * Base class and undo/redo states for part home transforms, selection, creation, deletion and
 * duplication. The base supplies no-op Apply and Revert, a Configure domain, IsEquivilent false
 * and EffectsSaveState true for subclasses to override. Creation, deletion and duplication keep
 * PartHolder snapshots: redo or undo of a removal respawns them through PartSpawner after making
 * sure effectors are registered with a serial controller, and the opposite direction deletes them
 * through PartDepot. Deletion also keeps every cross-reference removed with the parts and
 * reattaches it after the parts are respawned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using BotTangoSerial;
using JalveVio.Core.Events;

/// <summary>
/// Base ICommandState for a command that affects a part
/// </summary>
public abstract class PartCommandState : ICommandState 
{
    /// <summary>
    /// Set by the home-transform and creation states; the deletion and duplication states work from
    /// PartHolders and leave it unset.
    /// </summary>
    public Part target;

    public virtual void Apply()
    {
        
    }

    public virtual void Revert()
    {

    }

    public virtual bool IsEquivilent()
    {
        // Default false, so a state that does not override it is never reported as a no-op.
        return false;
    }

    public virtual CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public virtual string GetName()
    {
        return "Override name for Part Command State";
    }

    public virtual bool EffectsSaveState()
    {
        // Selection overrides this with false; every other state here leaves it true.
        return true;
    }
}

/// <summary>
/// Part home position ICommandState for undoing/redoing position changes
/// </summary>
public class PartHomePositionCommandState : PartCommandState
{
    public Vector3 startingPosition;
    public Vector3 endingPosition;

    /// <summary>
    /// The starting position is read from the part here, so construct this before moving the part.
    /// </summary>
    public PartHomePositionCommandState(Part target, Vector3 endingPosition)
    {
        this.target = target;
        this.endingPosition = endingPosition;

        this.startingPosition = target.HomeLocalPosition;
    }

    /// <summary>
    /// Starting and ending positions are equal until the caller assigns endingPosition after the
    /// move.
    /// </summary>
    public PartHomePositionCommandState(Part target)
    : this(target, target.HomeLocalPosition)
    { }

    public override void Apply()
    {
        target.SetHomeLocalPosition(endingPosition, true);
    }

    public override void Revert()
    {
        target.SetHomeLocalPosition(startingPosition, true);
    }

    public override bool IsEquivilent()
    {
        // Unity's Vector3 == is approximate, so sub-tolerance drift counts as no change.
        return startingPosition == endingPosition;
    }

    public override string GetName()
    {
        return "Home Position";
    }
}

/// <summary>
/// Part home rotation ICommandState for undoing/redoing rotation changes
/// </summary>
public class PartHomeRotationCommandState : PartCommandState
{
    public Quaternion startingRotation;
    public Quaternion endingRotation;

    /// <summary>
    /// As with position, the starting rotation is read from the part at construction.
    /// </summary>
    public PartHomeRotationCommandState(Part target, Quaternion endingRotation)
    {
        this.target = target;
        this.endingRotation = endingRotation;
        startingRotation = target.HomeLocalRotation;
    }

    public PartHomeRotationCommandState(Part target)
    : this(target, target.HomeLocalRotation)
    { }

    public override void Apply()
    {
        target.SetHomeLocalRotation(endingRotation, true);
    }

    public override void Revert()
    {
        target.SetHomeLocalRotation(startingRotation, true);
    }

    public override bool IsEquivilent()
    {
        // Unity's Quaternion == compares by dot product with a small tolerance, not exact
        // components.
        return startingRotation == endingRotation;
    }

    public override string GetName()
    {
        return "Home Rotation";
    }
}

/// <summary>
/// Part selection ICommandState for undoing/redoing changes to the PartSelectionSet
/// </summary>
public class PartSelectionCommandState : PartCommandState
{
    /// <summary>
    /// The lists are held as given, not copied.
    /// </summary>
    public List<Part> startingSelectedParts;
    public List<Part> endingSelectedParts;

    public override void Apply()
    {
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(SelectionUtil.PartsToSelectables(endingSelectedParts));
    }

    public override void Revert()
    {
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(SelectionUtil.PartsToSelectables(startingSelectedParts));
    }

    public PartSelectionCommandState(List<Part> startingSelectedParts, List<Part> endingSelectedParts)
    {
        this.startingSelectedParts = startingSelectedParts;
        this.endingSelectedParts = endingSelectedParts;

    }

    /// <summary>
    /// Order-insensitive comparison: equal counts and every starting part present in the ending
    /// list, e.g. [A, B] and [B, A] count as equivalent.
    /// </summary>
    public override bool IsEquivilent()
    {
        if(startingSelectedParts.Count != endingSelectedParts.Count)
        {
            return false;
        }

        foreach(var part in startingSelectedParts)
        {
            if(!endingSelectedParts.Contains(part))
            {
                return false;
            }
        }
        return true;
    }

    public override CommandStateDomain GetDomain()
    {
        // While the undo system is in Configure or Animate, selection counts as belonging to
        // either domain; in any other domain it is treated as Configure.
        if(StudioUndo.Instance.currentDomain == CommandStateDomain.Configure || StudioUndo.Instance.currentDomain == CommandStateDomain.Animate)
        {
            return CommandStateDomain.Any;
        }
        return CommandStateDomain.Configure;
    }

    public override string GetName()
    {
        return "Selection";
    }

    public override bool EffectsSaveState()
    {
        // Selection is not a change to saved data.
        return false;
    }

}

/// <summary>
/// Part created ICommandState for undoing/redoing the creation of a part.
/// Holds a PartHolder with the part held inside.
/// By default this command is not undoable in ModeState SETUP or ANIMATE
/// </summary>
public class PartCreatedCommandState : PartCommandState
{
    /// <summary>
    /// Snapshot of the part and its children taken at construction, or again by RebuildPartholder.
    /// </summary>
    private PartHolder partHolder;

    public override bool IsEquivilent()
    {
        return false;
    }

    public override void Apply()
    {
        // The root part and all its children are checked, since any of them may be an effector.
        List<Part> partsToRestore = new List<Part>();
        partsToRestore.Add(partHolder.part);
        partsToRestore.AddRange(partHolder.GetAllChildParts());

        foreach(var part in partsToRestore)
        {
            // A restored effector (motor or event) with no controller is attached to the default
            // controller before respawn, so it always has a driver.
            if (part is EffectorPart && SerialCommsManager.Instance.GetControllerForHardwareEffector(part as EffectorPart) == null)
            {
                // An effector with no controller is added to the default controller's metadata
                // before Restore respawns it.
                SerialCommsManager.Instance.controllerMetaData[SerialCommsManager.Instance.GetDefaultController()].AddEffector(part as EffectorPart);
            }
        }

        PartSpawner.Instance.Restore(new List<PartHolder> { partHolder });
    }

    public override void Revert()
    {
        // Undo deletes the live target part, not the snapshot, so the holder remains available for
        // redo.
        PartDepot.Instance.DeleteParts(new List<Part> { target }, false);
    }

    public override string GetName()
    {
        return "Part Created";
    }

    public PartCreatedCommandState(Part target) 
    {
        this.target = target;
        partHolder = new PartHolder(target);
    }

    /// <summary>
    /// Retakes the snapshot so a later redo reproduces the part as it is now rather than as it was
    /// at construction.
    /// </summary>
    public void RebuildPartholder()
    {
        partHolder = new PartHolder(target);
    }

}

/// <summary>
/// Parts deleted ICommandState for undoing/redoing the deletion of parts.
/// Holds a list of PartHolders for all the deleted Parts, a Dictionary of all MotorJointLinks that 
/// were deleted, and a mapping of all EffectorParts to the SerialController they were associated with.
/// </summary>
public class PartsDeletedCommandState : PartCommandState
{
    public List<PartHolder> deletedParts;
    /// <summary>
    /// The int stored for each link is handed back to Motor.AddJointLink on undo.
    /// </summary>
    public Dictionary<MotorJointLink, int> deletedLinks;
    public Dictionary<EffectorPart, SerialController> deletedControllerAssociations;
    public Dictionary<BotAnimationTrack, IAnimatable> nulledAnimationTracks;

    /// <summary>
    /// The four private maps are filled only by the constructor and read only in Revert.
    /// </summary>
    private Dictionary<PhysicsChain, List<PhysicsChainNode>> deletedPhysicsChainNodes;
    private Dictionary<IKChain, List<Part>> deletedIKChainReferences;
    private Dictionary<TargetPose, List<IAnimatableDriverTarget>> deletedPoseAnimatables;
    private Dictionary<PoseBlend, List<(PoseBlend.PoseBlendWeightPoint, int)>> deletedBlendTargets;

    public override bool IsEquivilent()
    {
        // An empty deletion counts as no change.
        return deletedParts.Count == 0;
    }

    public override string GetName()
    {
        // Plural name for more than one deleted part, singular otherwise.
        return deletedParts.Count > 1 ? "Parts Deleted" : "Part Deleted";
    }

    public override void Apply()
    {
        PartDepot.Instance.DeleteParts(deletedParts, false);
    }

    public override void Revert()
    {
        // Controller associations are restored before Restore so each effector is already
        // registered when it is respawned, the same order the created and duplicated states use.
        foreach (var link in deletedControllerAssociations)
        {
            SerialCommsManager.Instance.controllerMetaData[link.Value].AddEffector(link.Key);
        }

        // Parts come back before the links, tracks, chains and poses below, which refer to them.
        PartSpawner.Instance.Restore(deletedParts);

        foreach (var link in deletedLinks.Keys)
        {
            // Each link is reattached on both sides: the joint's motorLink and the motor's link
            // list with its recorded int.
            link.articulationJoint.motorLink = link;
            link.motor.AddJointLink(link, deletedLinks[link]);
        }

        //restore any nulled animation tracks
        foreach(var track in nulledAnimationTracks.Keys)
        {
            // Each track gets back the animatable it had before deletion, and its cached name is
            // cleared.
            track.animatable = nulledAnimationTracks[track];
            track.cachedAnimatableName = "";
        }

        //restore any PhysicsChain Nodes that were deleted
        foreach (var chain in deletedPhysicsChainNodes.Keys)
        {
            SimulationManager.Instance.RestoreNodes(deletedPhysicsChainNodes[chain]);
        }

        //restore any IKChain references that were deleted
        foreach (var chain in deletedIKChainReferences.Keys)
        {
            // Each stored part goes back into the chain slot for its type: a joint becomes
            // rootJoint, a Structure becomes TipPoint, and other types are ignored.
            foreach (var part in deletedIKChainReferences[chain])
            {
                if(part is ArticulationJoint)
                {
                    chain.rootJoint = part as ArticulationJoint;
                }
                else if (part is Structure)
                {
                    chain.TipPoint = part as Structure;
                }
            }
            (chain.partView as IKChainView).ResetViewTransformToHomeTransform();
        }

        //restore any pose animatables that were deleted
        foreach (var pose in deletedPoseAnimatables.Keys)
        {
            // Keyed by the animatable reached through each driver target; Dictionary.Add throws if
            // two targets of one pose yield the same animatable.
            var restoreList = new Dictionary<IAnimatable, IAnimatableDriverTarget>();
            foreach (var animatableDriverTarget in deletedPoseAnimatables[pose])
            {
                restoreList.Add(animatableDriverTarget.GetAnimatableDriver().GetAnimatable(), animatableDriverTarget);
            }
            pose.RestoreAnimatables(restoreList);
        }

        //restore any target pose in blend pose (weight) that were deleted
        foreach(var blend in deletedBlendTargets.Keys)
        {
            // The stored (weight point, int) pairs are turned into the dictionary form
            // RestoreTargetPoses takes.
            Dictionary<PoseBlend.PoseBlendWeightPoint, int> restoreBlendPoseTargetDictionary = new Dictionary<PoseBlend.PoseBlendWeightPoint, int>();
            for (int i = 0; i < deletedBlendTargets[blend].Count; i++)
            {
                restoreBlendPoseTargetDictionary.Add(deletedBlendTargets[blend][i].Item1, deletedBlendTargets[blend][i].Item2);
            }
            blend.RestoreTargetPoses(restoreBlendPoseTargetDictionary);

            // One added-event per restored weight point, sent after all of them are back in the
            // blend.
            foreach (var poseWeightDic in restoreBlendPoseTargetDictionary.Keys)
            {
                EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseAdded(blend, poseWeightDic, restoreBlendPoseTargetDictionary[poseWeightDic]));
            }
        }
    }

    public PartsDeletedCommandState(List<PartHolder> deletedParts, 
        Dictionary<MotorJointLink, int> deletedLinks, 
        Dictionary<EffectorPart, SerialController> deletedControllerAssociations, 
        Dictionary<BotAnimationTrack, IAnimatable> nulledAnimationTracks,
        Dictionary<PhysicsChain, List<PhysicsChainNode>> deletedPhysicsChainNodes, 
        Dictionary<IKChain, List<Part>> deletedIKChainReferences,
        Dictionary<TargetPose, List<IAnimatableDriverTarget>> deletedPoseAnimatables,
        Dictionary<PoseBlend, List<(PoseBlend.PoseBlendWeightPoint, int)>> deletedBlendTargets)
    {
        this.deletedParts = deletedParts;
        this.deletedLinks = deletedLinks;
        this.deletedControllerAssociations = deletedControllerAssociations;
        this.nulledAnimationTracks = nulledAnimationTracks;
        this.deletedPhysicsChainNodes = deletedPhysicsChainNodes;
        this.deletedIKChainReferences = deletedIKChainReferences;
        this.deletedPoseAnimatables = deletedPoseAnimatables;
        this.deletedBlendTargets = deletedBlendTargets;
    }
}

/// <summary>
/// Parts duplicated ICommandState for undoing/redoing  the duplicated parts.
/// Holds a list of PartHolders for all the duplicated Parts, and a list of 
/// MotorJointLinks that were created during the duplication.
/// </summary>
public class PartsDuplicatedCommandState : PartCommandState
{
    public List<PartHolder> duplicatedParts;
    public List<MotorJointLink> duplicatedJointLinks;

    public override bool IsEquivilent()
    {
        return duplicatedParts.Count == 0;
    }

    public override string GetName()
    {
        return duplicatedParts.Count > 1 ? "Parts Duplicated" : "Part Duplicated";
    }

    public override void Apply()
    {
        // Every duplicated root and all its children are collected so each effector among them is
        // checked.
        List<Part> partsToRestore = new List<Part>();
        foreach (var partHolder in duplicatedParts)
        {
            partsToRestore.Add(partHolder.part);
            partsToRestore.AddRange(partHolder.GetAllChildParts());
        }

        foreach (var part in partsToRestore)
        {
            if (part is EffectorPart && SerialCommsManager.Instance.GetControllerForHardwareEffector(part as EffectorPart) == null)
            {
                // Unlike creation, a duplicated effector rejoins its own recorded serialController
                // rather than the default one.
                SerialCommsManager.Instance.controllerMetaData[(part as EffectorPart).serialController].AddEffector(part as EffectorPart);
            }
        }

        // All duplicated holders are respawned in one Restore call after the controller
        // registrations.
        PartSpawner.Instance.Restore(duplicatedParts);
    }

    public override void Revert()
    {
        // Undo deletes the duplicated parts through their holders, leaving the holders available
        // for redo.
        PartDepot.Instance.DeleteParts(duplicatedParts, false);
    }

    /// <summary>
    /// The list is held as given; IsEquivilent and GetName read its count.
    /// </summary>
    public PartsDuplicatedCommandState(List<PartHolder> parts) 
    {
        this.duplicatedParts = parts;
    }
}
