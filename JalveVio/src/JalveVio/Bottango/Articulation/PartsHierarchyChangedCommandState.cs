/*
 * Runs a batch of part hierarchy moves as one undo step and also removes the physics chain nodes
 * recorded for it. Every constituent must be a PartHierarchyChangedCommandState, since each one is
 * cast to that type to reach its split parenting and index steps. Apply reparents every part
 * before setting any sibling index, then removes the recorded nodes from each chain. Revert
 * reparents and reindexes back in the same two passes, then hands each chain's node list to
 * SimulationManager to restore.
 */
namespace JalveVio.Bottango.Articulation
{
    using System.Collections.Generic;
    using UnityEngine;
    using JalveVio.Bottango;
    using JalveVio.Core.Utility;
    using static JalveVio.Bottango.Articulation.PartDepot;

    public class PartsHierarchyChangedCommandState : MultipleCommandWrapper
    {
        /// <summary>
        /// Maps each chain to the nodes this move takes out of it. The same lists are removed on
        /// Apply and restored on Revert.
        /// </summary>
        public Dictionary<PhysicsChain, List<PhysicsChainNode>> deletedPhysicsChainNodes;

        public PartsHierarchyChangedCommandState(List<ICommandState> commandStates, Dictionary<PhysicsChain, List<PhysicsChainNode>> deletedPhysicsChainNodes)
            : base(commandStates, "Hierarchy")
        {

            this.deletedPhysicsChainNodes = deletedPhysicsChainNodes;
        }


        public override void Apply()
        {
            foreach (ICommandState commandState in constituantCommands)
            {
                (commandState as PartHierarchyChangedCommandState).ApplyParenting();
            }

            // Indices are set in a second pass, after every reparenting in the batch has run. This
            // way no position is fixed while a later part could still be moved into or out of the
            // same sibling list.
            foreach (ICommandState commandState in constituantCommands)
            {
                (commandState as PartHierarchyChangedCommandState).ApplyIndex();
            }

            foreach (PhysicsChain chain in deletedPhysicsChainNodes.Keys)
            {
                chain.RemoveNodes(deletedPhysicsChainNodes[chain]);
            }
        }

        public override void Revert()
        {
            foreach (ICommandState commandState in constituantCommands)
            {
                (commandState as PartHierarchyChangedCommandState).RevertParenting();
            }

            foreach (ICommandState commandState in constituantCommands)
            {
                (commandState as PartHierarchyChangedCommandState).RevertIndex();
            }

            // Restoration goes through SimulationManager with the node list alone, whereas removal
            // in Apply goes through the chain itself.
            foreach (PhysicsChain chain in deletedPhysicsChainNodes.Keys)
            {
                SimulationManager.Instance.RestoreNodes(deletedPhysicsChainNodes[chain]);
            }
        }

        public override CommandStateDomain GetDomain()
        {
            return CommandStateDomain.Configure;
        }

        public override string GetName()
        {
            return "Hierarchy";
        }
    }
}
