/*
 * Keeps a registry of the parts in the scene and answers hierarchy questions about them by walking
 * the Unity transforms of their views, then mapping each transform back to a Part through GetPart.
 * The singleton is found lazily in the scene. Parts enter the registry through Register and leave
 * it through Clear or DeleteParts. Duplication clones the selected top-level subtrees through
 * PartHolder, respawns them with PartSpawner, then points motor links and IK chain ends at the
 * clones. Deletion detaches each part from motors, serial controllers, physics chains, IK chains,
 * poses, pose blends and animation tracks, and caches every binding so one undo entry can restore
 * them before the views are destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BotTangoSerial;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Used to store any ProjectParts in the scene
    /// </summary>
    public class PartDepot : MonoBehaviour
    {
        #region Singleton

        static PartDepot _instance;

        /// <returns>This manager instance</returns>
        public static PartDepot Instance
        {
            get
            {
                // The scene is searched only when no instance is cached. Unity's overloaded null
                // check also treats a destroyed instance as null, so a later call searches again.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<PartDepot>();
                }

                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// Parent transform for top-level part views. GetTopLevelParts reads its direct children,
        /// and ReparentPart moves a part back here when it is given no new parent.
        /// </summary>
        public Transform partSpawn;

        /// <summary>
        /// Registry of parts, kept in registration order. Register ignores a part that is already
        /// present, so each part appears at most once, and every type query iterates in this order.
        /// </summary>
        List<Part> parts = new List<Part>();
        public void Register(Part part)
        {
            if (!parts.Contains(part))
            {
                parts.Add(part);
            }
        }

        /// <summary>
        /// Reads the direct children of partSpawn in sibling order and keeps those carrying a
        /// PartView. It does not consult the registry, so any view under partSpawn counts.
        /// </summary>
        public List<Part> GetTopLevelParts()
        {
            List<Part> topLevelParts = new List<Part>();
            for (int i = 0; i < partSpawn.childCount; i++)
            {
                var view = partSpawn.GetChild(i).GetComponent<PartView>();
                if(view != null)
                {
                    topLevelParts.Add(view.part);
                }
            }
            return topLevelParts;
        }

        /// <summary>
        /// A linear search that matches either the part's own view object or any object in its
        /// partColliders. A click on a child collider therefore resolves to the owning part. The
        /// first match in registration order wins, and null is returned when nothing matches.
        /// </summary>
        public Part GetPart(GameObject gameObject)
        {
            foreach (var part in parts)
            {
                if(part.partView.gameObject == gameObject)
                {
                    return part;
                }
                if(part.partView.partColliders != null)
                {
                    foreach (var collider in part.partView.partColliders)
                    {
                        if(collider.gameObject == gameObject)
                        {
                            return part;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Filters by runtime type, so subclasses of T are included.
        /// </summary>
        public List<T> GetParts<T>() where T : Part
        {
            List<T> list = new List<T>();
            foreach (var part in parts)
            {
                if(part is T)
                {
                    list.Add(part as T);
                }
            }
            return list;
        }

        /// <summary>
        /// Same type filter as GetParts, but the result is typed as List&lt;Part&gt; for callers
        /// that need the base type.
        /// </summary>
        public List<Part> GetPartsOfTypeAsParts<T>() where T : Part
        {
            List<Part> list = new List<Part>();
            foreach (var part in parts)
            {
                if (part is T)
                {
                    list.Add(part);
                }
            }
            return list;
        }

        /// <summary>
        /// Destroying the top-level views takes their children with them. Unity's Destroy is
        /// deferred to the end of the frame. The registry is simply replaced, with none of the
        /// unbinding or undo work done in DeleteParts.
        /// </summary>
        public void Clear()
        {
            foreach (Part part in GetTopLevelParts())
            {
                UnityEngine.Object.Destroy(part.partView.gameObject);
            }

            parts = new List<Part>();
        }

        /// <summary>
        /// Depth-first and pre-order: each child is followed by its own descendants. A transform
        /// child that is not a registered part is skipped along with everything below it. Example:
        /// A has B (a part, with child C) and D (not a part, with child E); the result is [B, C].
        /// </summary>
        public List<Part> GetAllChildPartsRecursive(Part part)
        {
            List<Part> childParts = new List<Part>();
            for (int i = 0; i < part.partView.gameObject.transform.childCount; i++)
			{
                var child = GetPart(part.partView.transform.GetChild(i).gameObject);
                if (child != null)
                {
                    childParts.Add(child);
                    childParts.AddRange(GetAllChildPartsRecursive(child));
                }
            }
            return childParts;
        }

        /// <summary>
        /// Direct children only, in sibling order, with the same skipping of non-part transforms.
        /// </summary>
        public List<Part> GetAllChildParts(Part part)
        {
            List<Part> childParts = new List<Part>();
            for (int i = 0; i < part.partView.gameObject.transform.childCount; i++)
            {
                var child = GetPart(part.partView.transform.GetChild(i).gameObject);
                if (child != null)
                {
                    childParts.Add(child);
                }
            }
            return childParts;
        }

        /// <summary>
        /// A top-level part's transform parent is partSpawn, which maps to no part, so top-level
        /// parts return null here.
        /// </summary>
        public Part GetPartParent(Part part)
        {
            if (part.partView.transform.parent != null)
            {
                return GetPart(part.partView.transform.parent.gameObject);
            }
            return null;
        }

        /// <summary>
        /// Starts from the parent, so the given part itself is never returned. The search climbs
        /// until a parent of type T is found or the root is passed, and returns null if none
        /// matches.
        /// </summary>
        public T GetNearestPartParentOfType<T>(Part part) where T : Part
        {
            Part currentDepot = part;

            do
            {
                var parent = GetPartParent(currentDepot);

                if (parent != null && parent is T)
                {
                    return parent as T;
                }

                currentDepot = parent;

            } while (currentDepot != null);

            return null;
        }

        /// <summary>
        /// Each step up is inserted at the front, so the list runs from root to direct parent.
        /// Example: C under B under A gives [A, B].
        /// </summary>
        public List<Part> GetAllParentsInDecendingOrderOfPart(Part part)
        {
            List<Part> parents = new List<Part>();
            var currentParent = GetPartParent(part);
            while (currentParent != null)
            {
                parents.Insert(0, currentParent);
                currentParent = GetPartParent(currentParent);
            }
            return parents;
        }

        /// <summary>
        /// Root-first list reversed, giving the direct parent first. For the same example the
        /// result is [B, A].
        /// </summary>
        public List<Part> GetAllParentsInAscendingOrderOfPart(Part part)
        {
            var parents = GetAllParentsInDecendingOrderOfPart(part);
            parents.Reverse();
            return parents;
        }

        public int GetPartSiblingIndex(Part part)
        {
            return part.partView.transform.GetSiblingIndex();
        }

        /// <summary>
        /// The list is first reduced to its top-level members, so selected descendants do not break
        /// the comparison. Null means either that the parents differ or that all the parts share no
        /// part parent, such as at the top level.
        /// </summary>
        public Part GetSharedParent(List<Part> parts)
        {
            if(parts.Count == 0) { return null; }

            // Example: B and D under A, plus C under B. The reduced list is [B, D], both have
            // parent A, so A is returned.
            List<Part> listToCheck = Instance.GetAllTopLevelPartsFromListOfParts(parts);
			Part sharedParent = Instance.GetPartParent(listToCheck[0]);
            foreach (var part in listToCheck)
            {
                if(Instance.GetPartParent(part) != sharedParent)
                {
                    return null;
                }
            }
            return sharedParent;
        }

        /// <summary>
        /// Keeps only the parts that do not descend from another part in the same list, so the
        /// order of the input does not matter. Duplicate entries of the same part are not
        /// collapsed.
        /// </summary>
        public List<Part> GetAllTopLevelPartsFromListOfParts(List<Part> parts)
        {
            List<Part> allTopLevelParts = new List<Part>();
            List<Part> childrenOfParts = new List<Part>();

            foreach (var part in parts)
            {
                // Two cases are handled here. A descendant added earlier is removed from the
                // result. A descendant that appears anywhere in the input is recorded, so it is
                // skipped when reached later. Example: [C, A] with C under A adds C, then A
                // removes it, giving [A]; [A, C] records C while processing A, also giving [A].
                foreach (var child in Instance.GetAllChildPartsRecursive(part))
                {
                    if (allTopLevelParts.Contains(child))
                    {
                        allTopLevelParts.Remove(child);
                    }
                    if (parts.Contains(child) && !childrenOfParts.Contains(child))
                    {
                        childrenOfParts.Add(child);
                    }
                }
                if (!childrenOfParts.Contains(part))
                {
                    allTopLevelParts.Add(part);
                }
            }

            return allTopLevelParts;
        }

        /// <summary>
        /// Each selectable is cast with as, so the list mirrors the current selection entry by
        /// entry.
        /// </summary>
        List<Part> GetAllSelectedParts()
        {
            var selectedParts = new List<Part>();
            foreach (var selectable in StudioSelectionManager.Instance.PartSelectionSet.currentSelection)
            {
                selectedParts.Add(selectable as Part);
            }
            return selectedParts;
        }

        /// <summary>
        /// Returns a copy, so callers can iterate it while the registry changes underneath, as
        /// happens during deletion.
        /// </summary>
        public List<Part> GetAllParts()
        {
            List<Part> allParts = new List<Part>();
            allParts.AddRange(parts);
            return allParts;
        }

        /// <summary>
        /// Only top-level selected parts are duplicated directly. Their holders carry their
        /// children, so nested selections are copied once, as part of their ancestor.
        /// </summary>
        public void HandleDuplicateSelectedParts()
        {
            //create the duplicates
            var selectedParts = GetAllSelectedParts();
            var selectedTopLevelParts = GetAllTopLevelPartsFromListOfParts(selectedParts);
            var cloneMap = new Dictionary<Part, Part>();
            var holdersToDuplicate = new List<PartHolder>();

            foreach (var part in selectedTopLevelParts)
            {
                PartHolder newPartHolder = new PartHolder(part);

                // The map returned here pairs each original in the subtree with its clone. The
                // maps are merged so the rewiring below can look up any original across all the
                // duplicated subtrees.
                var newCloneMap = newPartHolder.ConvertToClone(null, true);

                foreach (var key in newCloneMap.Keys)
                {
                    cloneMap.Add(key, newCloneMap[key]);
                }

                holdersToDuplicate.Add(newPartHolder);
            }

            //spawn the duplicates
            PartSpawner.Instance.Restore(holdersToDuplicate);

            //finish settting up the duplicates
            foreach (var part in cloneMap.Keys)
            {
                // Motor links are rebuilt after spawning so they connect live clones. A cloned
                // joint is linked to the cloned motor when its motor was duplicated too; otherwise
                // it is linked to the original motor. Example: duplicating a joint alone gives a
                // clone driven by the same motor as the original.
                if(part is ArticulationJoint)
                {
                    var motorLink = (part as ArticulationJoint).motorLink;
                    if(motorLink != null)
                    {
                        var oldMotor = motorLink.motor;
                        var newMotor = oldMotor;
                        if (cloneMap.ContainsKey(oldMotor))
                        {
                            newMotor = cloneMap[oldMotor] as Motor;
                        }
                        var newLink = new MotorJointLink(cloneMap[part] as ArticulationJoint, newMotor);
                        newLink.RegisterWithJointAndMotor();
                    }
                    
                }
            }

            // An IK chain clone has its root and tip repointed only when those parts were cloned
            // in the same operation. Otherwise they are left as they are on the clone.
            foreach (var part in cloneMap.Keys)
            {
                if (part is IKChain)
                {
                    var oldRoot = (part as IKChain).rootJoint;
                    if (oldRoot != null && cloneMap.ContainsKey(oldRoot))
                    {
                        (cloneMap[part] as IKChain).rootJoint = cloneMap[oldRoot] as ArticulationJoint;
                    }

                    var oldTip = (part as IKChain).TipPoint;
                    if (oldTip != null && cloneMap.ContainsKey(oldTip))
                    {
                        (cloneMap[part] as IKChain).TipPoint = cloneMap[oldTip] as Structure;
                    }
                }
            }

            //finish off selection, command state stuff
            var oldSelection = Instance.GetAllSelectedParts();

            // The holders' parts are the top-level clones, and they become the new selection.
            List<Part> newParts  = new List<Part>();
            foreach (var holder in holdersToDuplicate)
            {
                newParts.Add(holder.part);
            }

            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(SelectionUtil.PartsToSelectables(newParts));

            // The duplication and the selection change are registered as one undo entry. The old
            // selection was captured before SetSelection replaced it.
            var commandState = new PartsDuplicatedCommandState(holdersToDuplicate);

            var selectionState = new PartSelectionCommandState(oldSelection, newParts);

            var commandStateList = new List<ICommandState>() { commandState, selectionState };
            StudioUndo.Instance.RegisterCommandState(new MultipleCommandWrapper(commandStateList, "Parts Duplicated"));
        }

        /// <summary>
        /// Flattens each holder into its part plus descendants. The other overload reduces that
        /// list back to top-level parts before building its own holders.
        /// </summary>
        public void DeleteParts(List<PartHolder> holders, bool undoable)
        {
            List<Part> serializedParts = new List<Part>();
            foreach (var holder in holders)
            {
                serializedParts.Add(holder.part);
                serializedParts.AddRange(holder.GetAllChildParts());
            }
            DeleteParts(serializedParts, undoable);
        }

        public void DeleteParts(List<Part> partsToDelete, bool undoable)
        {
            // Holders are built for top-level parts only, before anything is detached or
            // destroyed, so they snapshot whole subtrees for undo.
            var allTopLevelParts = GetAllTopLevelPartsFromListOfParts(partsToDelete);

            List<PartHolder> holders = new List<PartHolder>();
            foreach (var part in allTopLevelParts)
            {
                holders.Add(new PartHolder(part));
            }

            //setup cached tracking things
            Dictionary<MotorJointLink, int> motorLinks = new Dictionary<MotorJointLink, int>();
            // Remembers which controller each deleted effector belonged to, so undo can reattach
            // it.
            Dictionary<EffectorPart, SerialController> serialEffectors = new Dictionary<EffectorPart, SerialController>();
            Dictionary<PhysicsChain, List<PhysicsChainNode>> chainLinks = new Dictionary<PhysicsChain, List<PhysicsChainNode>>();
            Dictionary<IKChain, List<Part>> ikBindings = new Dictionary<IKChain, List<Part>>();
            Dictionary<TargetPose, List<IAnimatableDriverTarget>> poseBindings = new Dictionary<TargetPose, List<IAnimatableDriverTarget>>();
            // Each removed weight point is kept with its index in the blend, so it can be
            // reinserted at the same position.
            Dictionary<PoseBlend, List<(PoseBlend.PoseBlendWeightPoint, int)>> poseBlendBindings = new Dictionary<PoseBlend, List<(PoseBlend.PoseBlendWeightPoint, int)>>();

            //gather all parts from 'holders'
            List<Part> allParts = new List<Part>();
            foreach (var holder in holders)
            {
                allParts.Add(holder.part);
                allParts.AddRange(holder.GetAllChildParts());
            }

            //clean them all up
            List<ISelectable> selectablesToDeregister = new List<ISelectable>();
            // Every part in every deleted subtree is processed, and each kind of binding is cached
            // before it is cut.
            foreach (var part in allParts)
            {
                if(part is Motor)
                {
                    var motor = part as Motor;
                    // The value stored is the link's index in the motor's jointLinks. ContainsKey
                    // stops a link from being recorded twice when both its motor and its joint are
                    // deleted.
                    for (int i = 0; i < motor.jointLinks.Count; i++)
                    {
                        if (!motorLinks.ContainsKey(motor.jointLinks[i]))
                        {
                            motorLinks.Add(motor.jointLinks[i], i);
                        }
                    }
                }

                if (part is EffectorPart)
                {
                    var hardwareEffector = part as EffectorPart;
                    // The effector is removed from the controller's metadata, and also from the
                    // controller itself when it has a serial effector.
                    var controller = SerialCommsManager.Instance.GetControllerForHardwareEffector(hardwareEffector);
                    serialEffectors.Add(hardwareEffector, controller);
                    SerialCommsManager.Instance.controllerMetaData[controller].RemoveEffector(hardwareEffector);
                    if(hardwareEffector.GetSerialEffector() != null)
                    {
                        controller.RemoveEffector(hardwareEffector.GetSerialEffector());
                    }
                }

                if (part is ArticulationJoint)
                {
                    var joint = part as ArticulationJoint;
                    // A link already gathered from its motor is skipped. Otherwise its index is
                    // read from the motor's list, which is still intact at this point.
                    if (joint.motorLink != null && !motorLinks.ContainsKey(joint.motorLink))
                    {
                        motorLinks.Add(joint.motorLink, joint.motorLink.motor.jointLinks.IndexOf(joint.motorLink));
                    }

                    // Nodes are grouped per physics chain and removed from that chain one at a
                    // time as they are met.
                    if (joint.associatedNode != null)
                    {
                        if (!chainLinks.ContainsKey(joint.associatedNode.parentChain))
                        {
                            chainLinks.Add(joint.associatedNode.parentChain, new List<PhysicsChainNode>());
                        }
                        chainLinks[joint.associatedNode.parentChain].Add(joint.associatedNode);
                        joint.associatedNode.parentChain.RemoveNodes(new List<PhysicsChainNode>() { joint.associatedNode });
                    }
                }

                // Removing the part from the registry now means that the GetParts lookups later in
                // this same loop no longer see parts that have already been processed.
                if (parts.Contains(part))
                {
                    parts.Remove(part);
                }

                if (part != null)
                {
                    selectablesToDeregister.Add(part as ISelectable);
                }



                // Any IK chain that uses this part as root or tip has that reference cleared, and
                // the pairing is recorded for undo.
                foreach (var ikChain in GetParts<IKChain>())
                {
                    bool isBoundToChain = false;

                    if(ikChain.rootJoint == part)
                    {
						ikChain.rootJoint = null;
                        isBoundToChain = true;
                    }
                    else if(ikChain.TipPoint == part)
                    {
						ikChain.TipPoint = null;
						isBoundToChain = true;
					}

                    if(isBoundToChain)
                    {
                        if (!ikBindings.ContainsKey(ikChain))
                        {
                            ikBindings.Add(ikChain, new List<Part>());
                        }
                        ikBindings[ikChain].Add(part);
                    }
                }

                // The part is removed from every target pose that contains it. The driver target
                // value it held in that pose is recorded for undo.
                if (part is IAnimatable)
                {
                    foreach (var poseTarget in GetParts<TargetPose>())
                    {
                        var currentPose = poseTarget.GetCurrentPose(false);
                        if (currentPose.ContainsKey(part as IAnimatable))
                        {
                            poseTarget.DeleteAnimatable(new List<IAnimatable>() { part as IAnimatable }, false);

                            if (!poseBindings.ContainsKey(poseTarget))
                            {
                                poseBindings.Add(poseTarget, new List<IAnimatableDriverTarget>());
                            }

                            poseBindings[poseTarget].Add(currentPose[part as IAnimatable]);
                        }
                    }
                }

                // The weight point's index is read before DeletePoses removes it from the blend's
                // list.
                if (part is TargetPose)
                {
                    foreach (var poseBlend in GetParts<PoseBlend>())
                    {
						var weightpoint = poseBlend.GetBlendWeightPointForPose(part as TargetPose);
                        if (weightpoint != null)
                        {
                            int weightPointIndex = poseBlend.weightPoints.IndexOf(weightpoint);
                            poseBlend.DeletePoses(new List<TargetPose> { part as TargetPose });
                            if (!poseBlendBindings.ContainsKey(poseBlend))
                            {
                                poseBlendBindings.Add(poseBlend, new List<(PoseBlend.PoseBlendWeightPoint, int)>());
                            }

                            poseBlendBindings[poseBlend].Add((weightpoint, weightPointIndex));
                        }
					}
                }
            }

            //break chains in stepper motors
            foreach (var motorLink in motorLinks.Keys)
            {
                // Links are broken only after the gathering loop, because the indices recorded
                // above depend on each motor's jointLinks being unchanged. Removing links earlier
                // would shift the indices of links recorded later.
                motorLink.motor.RemoveJointLink(motorLink);
                motorLink.articulationJoint.motorLink = null;
            }

            // handle removal of animations
            Dictionary<BotAnimationTrack, IAnimatable> animations = new Dictionary<BotAnimationTrack, IAnimatable>();
            // Tracks stay in their clips. Each track that pointed at a deleted part keeps the
            // part's name and loses the reference, and the original pairing is kept for undo.
            foreach (var part in allParts)
            {
                if(part is IAnimatable)
                {
                    foreach (var clip in AnimationManager.Instance.animationClips)
                    {
                        foreach (var track in clip.animationTracks)
                        {
                            if(track.animatable == part as IAnimatable)
                            {
                                animations.Add(track, track.animatable);
                                track.cachedAnimatableName = (track.animatable as Part).Name;
                                track.animatable = null;
                            }
                        }
                    }
                }
            }

            //deregister from selection set
            StudioSelectionManager.Instance.PartSelectionSet.DeregisterSelectables(selectablesToDeregister);

            //destroy the parts in the scene
            foreach (var holder in holders)
            {
                // DestroyImmediate removes the views, with their children, before the destroyed
                // event is sent, rather than at the end of the frame.
                UnityEngine.Object.DestroyImmediate(holder.part.partView.gameObject);
            }

            //send command event
            EventsManager.Instance.SendEvent(new UIEvent_PartsDestroyed(allParts));

            //register undo state
            if (undoable)
            {
                // The selection state runs from the original partsToDelete list, which may include
                // children, to an empty selection. Undo therefore reselects what was deleted.
                List<ICommandState> allStates = new List<ICommandState>();
                allStates.Add(new PartsDeletedCommandState(holders, motorLinks, serialEffectors, animations, chainLinks, ikBindings, poseBindings, poseBlendBindings));

                //add a selection state: pretend nothing is selected after the command 
                //(so we can save and DeregisterSelectables)
                StudioSelectionManager.Instance.PartSelectionSet.ClearSelection();
                PartSelectionCommandState selectionState = new PartSelectionCommandState(partsToDelete, new List<Part>());
                allStates.Add(selectionState);

                MultipleCommandWrapper commandState = new MultipleCommandWrapper(allStates, "Part Deleted");
                StudioUndo.Instance.RegisterCommandState(commandState);
            }
        }

        public void DeleteAllSelectedParts()
        {
            var selectedParts = GetAllSelectedParts();

            // A count of 0 or 1 gets the singular wording.
            string title = selectedParts.Count > 1 ? "Delete Selected Parts?" : "Delete Selected Part?";
            string description = selectedParts.Count > 1 ? "Are you sure you want to delete these parts? Any child parts will be deleted as well." : "Are you sure you want to delete this part? Any child parts will be deleted as well.";

            // The selected list is captured now, and deletion runs only when the modal's confirm
            // callback fires.
            GenericModalData genericModalData = new GenericModalData(title, description, () => { DeleteParts(selectedParts, true); });

            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(genericModalData));
        }

        /// <summary>
        /// Only top-level views are deactivated. Their children become inactive in the hierarchy,
        /// while their own active flags are left unchanged.
        /// </summary>
        public void HideAllParts()
        {
            var topLevelParts = GetTopLevelParts();
            foreach (var part in topLevelParts)
            {
                part.partView.gameObject.SetActive(false);
            }
        }
        public void UnhideAllParts()
        {
            var topLevelParts = GetTopLevelParts();
            foreach (var part in topLevelParts)
            {
                part.partView.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Both SetParent calls keep the world pose: the first passes true explicitly, and the
        /// one-argument overload does so by default. The home local position and rotation are then
        /// reset from the new local transform, so the part's home pose matches its new parent
        /// space.
        /// </summary>
        public void ReparentPart(Part target, Part newParent)
        {
            if(newParent != null)
            {
                target.partView.transform.SetParent(newParent.partView.transform, true);
            }
            else
            {
                target.partView.transform.SetParent(partSpawn);
            }
            target.SetHomeLocalPosition(target.partView.transform.localPosition, false);
            target.SetHomeLocalRotation(target.partView.transform.localRotation, false);

            EventsManager.Instance.SendEvent(new UIEvent_PartReparented(target, newParent));
        }

        /// <summary>
        /// The event reports the requested index.
        /// </summary>
        public void SetPartSiblingIndex(Part target, int index)
        {
            target.partView.transform.SetSiblingIndex(index);
            EventsManager.Instance.SendEvent(new UIEvent_PartIndexChanged(target, index));
        }

        /// <summary>
        /// Builds a jog to home positions. It includes pose blends, event casters that have a home
        /// target, one joint per sibling group, and any motor not driven by an included joint.
        /// Parts in the ignore list are skipped, and that list is first expanded to cover every
        /// sub-animatable of the given animatables.
        /// </summary>
        public Jogger.JogParams GetJogToHomeParams(List<IAnimatable> animatablesWithSubanimatablesToIngore)
        {
            var jogParams = new Jogger.JogParams(new List<IAnimatableDriverTarget>());

            List<IAnimatable> animatablesToIgnore = new List<IAnimatable>();

            //all animatables with ones to ignore
            foreach (var animatable in animatablesWithSubanimatablesToIngore)
            {
                if (!animatablesToIgnore.Contains(animatable))
                {
                    animatablesToIgnore.Add(animatable);
                }

                foreach (var subAnimatable in animatable.GetAnimatableDriver().GetAllSubAnimatables(true))
                {
                    if (!animatablesToIgnore.Contains(subAnimatable))
                    {
                        animatablesToIgnore.Add(subAnimatable);
                    }
                }
            }

            //factor in poseblends, butnot ignored ones

            
            foreach (var poseBlend in GetParts<PoseBlend>())
            {
                if (animatablesToIgnore.Contains(poseBlend)) { continue; }

                // The blend's home target is added both as a jog target and to
                // animatablesToIgnoreSubanimatablesAndSiblings.
                var target = poseBlend.GetAnimatableDriver().GetHomeTarget();
                jogParams.targets.Add(target);
                jogParams.animatablesToIgnoreSubanimatablesAndSiblings.Add(target);
            }

            //factor in events, not ignored ones
            foreach (var eventCaster in GetParts<EventCaster>())
            {
                if (animatablesToIgnore.Contains(eventCaster)) { continue; }

                if(eventCaster.GetAnimatableDriver().GetHomeTarget() != null)
                {
                    jogParams.targets.Add(eventCaster.GetAnimatableDriver().GetHomeTarget());
                }
            }

            // factoring joints, not including ignored automatic
            List<Motor> motorsChecked = new List<Motor>();
            List<ArticulationJoint> jointsSet = new List<ArticulationJoint>();
            foreach (var joint in GetParts<ArticulationJoint>())
            {
                if (animatablesToIgnore.Contains(joint)) { continue; }

                // A joint is skipped when it is a sibling of a joint already included, so each
                // sibling group contributes one home target. Example: siblings J1 and J2 give J1's
                // target, and J2 is found among J1's siblings and skipped.
                bool jointOrSiblingIncluded = false;
                foreach (var setJoint in jointsSet)
                {
                    if (setJoint.GetAnimatableDriver().GetAllSiblingAnimatables().Contains(joint))
                    {
                        jointOrSiblingIncluded = true;
                        break;
                    }
                }

                if (!jointOrSiblingIncluded)
                {
                    jogParams.targets.Add(joint.GetAnimatableDriver().GetHomeTarget());
                    jointsSet.Add(joint);

                    // Sub-animatables of the included joint are recorded, so the motor pass below
                    // does not add a second target for a motor the joint already drives.
                    foreach (var item in joint.GetAnimatableDriver().GetAllSubAnimatables(false))
                    {
                        if (!motorsChecked.Contains(item as Motor))
                        {
                            motorsChecked.Add(item as Motor);
                        }
                    }
                }
            }

            //factor in remianing motors
            foreach (var motor in GetParts<Motor>())
            {
                if (animatablesToIgnore.Contains(motor)) { continue; }

                // A motor not reached through any included joint gets its own home target.
                if (!motorsChecked.Contains(motor))
                {
                    jogParams.targets.Add(motor.GetAnimatableDriver().GetHomeTarget());
                }
            }

            return jogParams;
        }
    }
}
