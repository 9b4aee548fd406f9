/*
 * The inverse of PhysicsChainJointsAdded: Apply removes the nodes chain by chain through the
 * shared GroupByChain, and Revert restores them all in one call.
 */
using System.Collections.Generic;

namespace JalveVio.Bottango
{
    /// <summary>
    /// Undo step for joints removed from physics chains; undo puts the same node objects back.
    /// </summary>
    public class PhysicsChainJointsRemoved : BaseSimulationCommandState
    {
        public List<PhysicsChainNode> nodes;

        public PhysicsChainJointsRemoved(List<PhysicsChainNode> nodes)
        {
            // Copying the list keeps the step's nodes fixed after construction.
            this.nodes = new List<PhysicsChainNode>(nodes);
        }

        public override void Apply()
        {
            foreach (KeyValuePair<PhysicsChain, List<PhysicsChainNode>> chainNodes in PhysicsChainJointsAdded.GroupByChain(nodes))
            {
                SimulationManager.Instance.RemoveNodes(chainNodes.Key, chainNodes.Value);
            }
        }

        public override void Revert()
        {
            SimulationManager.Instance.RestoreNodes(nodes);
        }

        public override string GetName()
        {
            return "Physics Chain Joints Removed";
        }
    }
}
