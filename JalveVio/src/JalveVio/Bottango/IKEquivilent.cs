/*
 * Builds a copy of an IK chain's parts as plain GameObjects so that a HybridInverseKinematicsNode
 * can solve on the copy instead of on the live part views. The constructor first recreates each
 * ancestor of the root joint as a nested "parent holder". It then places a root sim object under
 * the innermost holder and walks the PartHolder tree toward the tip, adding one sim object per
 * tree level. Chain joints get an IKJointEquivilent stored in jointEquivilents, parts between them
 * are tagged "ExcludeFromIK", and the tip point becomes the solver's end node. After the solver
 * processes the chain, each solver node is mapped back to its Part through a GameObject lookup so
 * the matching IKJointEquivilent can be configured.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango.Articulation;

namespace JalveVio.Bottango
{
    public class IKEquivilent
    {
        public IKEquivilent(IKChain iKChain, Transform parentTransform, GameObject debugPrefab = null)
        {
            this.iKChain = iKChain;

            //start by building the parent structure
            PartHolder rootStart = new PartHolder(iKChain.rootJoint);
            // The loop nests each holder under the previous one, so the first entry becomes the
            // outermost holder under parentTransform and the last becomes the direct parent of the
            // root sim object.
            List<Part> allParentParts = PartDepot.Instance.GetAllParentsInAscendingOrderOfPart(iKChain.rootJoint);
            Transform currentParent = null;
            topLevelParent = null;
            for (int i = 0; i < allParentParts.Count; i++)
            {
                var parentHolder = new GameObject(allParentParts[i].Name + " parent holder");

                if (i == 0)
                {
                    parentHolder.transform.parent = parentTransform;
                    topLevelParent = parentHolder.transform;
                }
                else
                {
                    parentHolder.transform.parent = currentParent;
                }

                currentParent = parentHolder.transform;
                // Local pose is copied because each holder sits under the holder made from the
                // previous ancestor, matching how the part views are nested.
                parentHolder.transform.localPosition = allParentParts[i].partView.transform.localPosition;                
                parentHolder.transform.localRotation = allParentParts[i].partView.transform.localRotation;
            }

            //then we build the initial part structure we'll use to solve IK
            Dictionary<GameObject, Part> transformPartLookup = new Dictionary<GameObject, Part>();
            if (debugPrefab != null)
            {
                rootObject = GameObject.Instantiate(debugPrefab);
                rootObject.name = iKChain.rootJoint.Name + " sim";
            }
            else
            {
                rootObject = new GameObject(iKChain.rootJoint.Name + " sim");
            }

            transformPartLookup.Add(rootObject, iKChain.rootJoint);

            // With no ancestors the loop above never runs, so the root sim object hangs directly
            // under parentTransform.
            if (currentParent == null)
            {
                rootObject.transform.parent = parentTransform;
            }
            else
            {
                rootObject.transform.parent = currentParent;
            }
            rootObject.transform.localPosition = iKChain.rootJoint.partView.transform.localPosition;
            rootObject.transform.localRotation = iKChain.rootJoint.partView.transform.localRotation;

            // The list ends with the tip point, and the loop below starts at index 1, treating
            // entry 0 as the root already created above.
            List<Part> partList = new List<Part>();
            foreach (var joint in iKChain.GetAllJointsFromRootToTip())
            {
                partList.Add(joint);
            }
            partList.Add(iKChain.TipPoint);
            ikComponent = rootObject.AddComponent<HybridInverseKinematicsNode>();
            // The solver runs only when UpdateSolver is called, not on Unity's update loop.
            ikComponent.solveOnUpdate = false;

            var equivilent = rootObject.AddComponent<IKJointEquivilent>();
            jointEquivilents.Add(iKChain.rootJoint, equivilent);

            int currentIndex = 1;
            PartHolder currentHolder = rootStart;
            Transform currentObject = rootObject.transform;
            Transform tip = null;

            // Each pass goes down one level of the PartHolder tree. currentIndex advances only
            // when that level is the next chain part. Example: root, then a non-chain part A, then
            // joint J1, then the tip. Pass one makes an excluded A sim and the index stays 1. Pass
            // two makes J1 and the index becomes 2. Pass three makes the tip and the index becomes
            // 3, ending the loop.
            while (currentIndex < partList.Count)
            {
                var nextPart = partList[currentIndex];

                PartHolder nextHolder = null;
                // Picks the first child that is, or has below it, the next chain part. This
                // requires every chain part to lie in order within the holder tree under the root.
                foreach (var child in currentHolder.children)
                {
                    if (child.part == nextPart || child.GetAllChildParts().Contains(nextPart))
                    {
                        nextHolder = child;
                        break;
                    }
                }

                GameObject newObject;

                // Only chain parts get the debug prefab; in-between parts are always empty
                // GameObjects.
                if (debugPrefab != null && nextHolder.part == nextPart)
                {
                    newObject = GameObject.Instantiate(debugPrefab);
                    newObject.name = nextHolder.part.Name + " sim";
                }
                else
                {
                    newObject = new GameObject(nextHolder.part.Name + " sim");
                }

                transformPartLookup.Add(newObject, nextHolder.part);

                newObject.transform.parent = currentObject;
                currentObject = newObject.transform;

                // World pose is copied here so each sim object lands exactly on its part view,
                // whatever pose its sim parent has.
                newObject.transform.position = nextHolder.part.partView.transform.position;
                newObject.transform.rotation = nextHolder.part.partView.transform.rotation;

                if (nextHolder.part == nextPart)
                {
                    // The last entry is the tip. It becomes the solver's end node and gets no
                    // IKJointEquivilent; every other chain entry is cast to ArticulationJoint.
                    if (currentIndex == partList.Count - 1)
                    {
                        tip = newObject.transform;
                    }
                    else
                    {                        
                        ArticulationJoint joint = nextPart as ArticulationJoint;
                        var jointEquivilent = newObject.AddComponent<IKJointEquivilent>();                        
                        jointEquivilents.Add(joint, jointEquivilent);                        
                    }
                    currentIndex++;
                }
                else
                {
                    // In-between parts keep the real hierarchy's transforms but carry this tag to
                    // set them apart from chain joints.
                    newObject.tag = "ExcludeFromIK";
                }
                currentHolder = nextHolder;
            }

            ikComponent.mode = HybridInverseKinematicsNode.IKMode.Orientation;
            ikComponent.enableJointLimits = true;
            ikComponent.jointLimitStrength = 1f;            
            ikComponent.useStrictLimits = true;
            ikComponent.rootNode = rootObject.transform;
            ikComponent.endNode = tip;
            // Whether the end must match the target's orientation, in global space, follows the
            // chain's matchTargetRotation flag. The target is the chain's own part view.
            ikComponent.constrainEndOrientation = iKChain.matchTargetRotation;
            ikComponent.constrainInGlobalSpace = iKChain.matchTargetRotation;
            ikComponent.targetTransform = iKChain.partView.transform;

            // These calls come after rootNode, endNode and the other settings are assigned, so the
            // processed chain uses them.
            ikComponent.ResetAll();
            ikComponent.ProcessChain();

            for (int i = 0; i < ikComponent.nodes.Count; i++)
            {
                // Every sim object was added to the lookup, so each node's transform resolves to a
                // Part; only ArticulationJoints are configured, which skips the tip.
                Part part = transformPartLookup[ikComponent.nodes[i].jointTransform.gameObject];
                if (part is ArticulationJoint)
                {
                    var joint = part as ArticulationJoint;
                    var jointEq = GetJointEquivilentForJoint(joint);
                    jointEq.Configure(joint, ikComponent.nodes[i]);
                }
            }
        }

        /// <summary>
        /// Destroying the outermost holder also removes the whole sim hierarchy below it. With no
        /// parent parts, topLevelParent is null and the root sim object is destroyed instead.
        /// </summary>
        public void Destroy()
        {
            if (topLevelParent != null)
            {
                GameObject.Destroy(topLevelParent.gameObject);
            }
            else if (rootObject != null)
            {
                GameObject.Destroy(rootObject);
            }
        }

        /// <summary>
        /// Applies the same sync flag to every joint equivalent, the root included.
        /// </summary>
        public void SetSyncronizeWithParts(bool sync)
        {
            foreach (var key in jointEquivilents.Keys)
            {
                jointEquivilents[key].sync = sync;
            }
        }

        /// <summary>
        /// Returns null for a joint that is not part of this chain.
        /// </summary>
        public IKJointEquivilent GetJointEquivilentForJoint(ArticulationJoint joint)
        {
            if (jointEquivilents.ContainsKey(joint))
            {
                return jointEquivilents[joint];
            }

            return null;
        }

        /// <summary>
        /// Solving happens only here, since solveOnUpdate was turned off when the chain was built.
        /// </summary>
        public void UpdateSolver()
        {
            ikComponent.UpdateSolver();
        }

        public IKChain iKChain;
        public GameObject rootObject;
        public Transform topLevelParent;
        /// <summary>
        /// Holds the root joint and each later chain joint, but never the tip point.
        /// </summary>
        public Dictionary<ArticulationJoint, IKJointEquivilent> jointEquivilents = new Dictionary<ArticulationJoint, IKJointEquivilent>();
        HybridInverseKinematicsNode ikComponent;
    }
}
