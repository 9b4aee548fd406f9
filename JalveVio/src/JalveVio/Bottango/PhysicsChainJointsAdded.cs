/*
 * Undo step for joints added to physics chains; it holds its own copy of the node list. Revert
 * groups the nodes by parent chain and removes each group through SimulationManager, and Apply
 * restores them all in one call. GroupByChain is shared with PhysicsChainJointsRemoved.
 */
using System.Collections.Generic;

namespace JalveVio.Bottango
{
    /// <summary>
    /// Undo step for joints added to physics chains. It is registered after the nodes were added,
    /// so redo restores the same node objects.
    /// </summary>
    public class PhysicsChainJointsAdded : BaseSimulationCommandState
    {
        public List<PhysicsChainNode> nodes;

        public PhysicsChainJointsAdded(List<PhysicsChainNode> nodes)
        {
            // Copied so that later changes to the caller's list do not affect the step.
            this.nodes = new List<PhysicsChainNode>(nodes);
        }

        public override void Apply()
        {
            SimulationManager.Instance.RestoreNodes(nodes);
        }

        public override void Revert()
        {
            foreach (KeyValuePair<PhysicsChain, List<PhysicsChainNode>> chainNodes in GroupByChain(nodes))
            {
                SimulationManager.Instance.RemoveNodes(chainNodes.Key, chainNodes.Value);
            }
        }

        public override string GetName()
        {
            return "Physics Chain Joints Added";
        }

        /// <summary>
        /// Keeps input order within each chain; for example, nodes a and b of chain X and node c of
        /// chain Y give X with [a, b] and Y with [c].
        /// </summary>
        public static Dictionary<PhysicsChain, List<PhysicsChainNode>> GroupByChain(List<PhysicsChainNode> nodes)
        {
            Dictionary<PhysicsChain, List<PhysicsChainNode>> grouped = new Dictionary<PhysicsChain, List<PhysicsChainNode>>();
            foreach (PhysicsChainNode node in nodes)
            {
                if (!grouped.ContainsKey(node.parentChain))
                {
                    grouped.Add(node.parentChain, new List<PhysicsChainNode>());
                }
                grouped[node.parentChain].Add(node);
            }
            return grouped;
        }
    }
}
