/*
 * Undo step for switching a physics chain's configuration type. The constructor records the type,
 * the root configuration and each node's configuration object by reference, and Capture records
 * the same after the switch. Apply and Revert hand one side to Set, which writes it back onto the
 * chain and clears the simulation.
 */
using System.Collections.Generic;

namespace JalveVio.Bottango
{
    /// <summary>
    /// Undo step for switching a chain between Simple and Advanced. Switching replaces the
    /// configuration objects, so the step keeps the objects of both sides: built before the switch,
    /// then Capture after it.
    /// </summary>
    public class PhysicsChainConfigurationTypeChanged : BaseSimulationCommandState
    {
        public PhysicsChain chain;

        /// <summary>
        /// Configuration objects are held by reference, not copied, so restoring a side puts back
        /// those exact objects.
        /// </summary>
        private PhysicsChain.ConfigType oldType;
        private PhysicsChain.ConfigType newType;
        private PhysicsChainConfiguration oldRootConfiguration;
        private PhysicsChainConfiguration newRootConfiguration;
        private Dictionary<PhysicsChainNode, PhysicsChainConfiguration> oldNodeConfigurations;
        private Dictionary<PhysicsChainNode, PhysicsChainConfiguration> newNodeConfigurations;

        public PhysicsChainConfigurationTypeChanged(PhysicsChain chain)
        {
            this.chain = chain;
            oldType = chain.configType;
            oldRootConfiguration = chain.root.configuration;
            // Taken before the switch; Capture must run after it, or the new side holds default
            // values.
            oldNodeConfigurations = GetNodeConfigurations();
        }

        /// <summary>
        /// Records the chain's state after the change.
        /// </summary>
        public void Capture()
        {
            newType = chain.configType;
            newRootConfiguration = chain.root.configuration;
            newNodeConfigurations = GetNodeConfigurations();
        }

        private Dictionary<PhysicsChainNode, PhysicsChainConfiguration> GetNodeConfigurations()
        {
            Dictionary<PhysicsChainNode, PhysicsChainConfiguration> configurations = new Dictionary<PhysicsChainNode, PhysicsChainConfiguration>();
            foreach (PhysicsChainNode node in chain.nodes)
            {
                // Keyed by node; the indexer overwrites an existing entry instead of throwing on a
                // repeated node.
                configurations[node] = node.configuration;
            }
            return configurations;
        }

        private void Set(PhysicsChain.ConfigType type, PhysicsChainConfiguration rootConfiguration, Dictionary<PhysicsChainNode, PhysicsChainConfiguration> nodeConfigurations)
        {
            // Nodes absent from the given dictionary keep whatever configuration they currently
            // have.
            chain.configType = type;
            chain.root.configuration = rootConfiguration;
            foreach (KeyValuePair<PhysicsChainNode, PhysicsChainConfiguration> pair in nodeConfigurations)
            {
                pair.Key.configuration = pair.Value;
            }
            // The simulation is cleared after the configurations are swapped back.
            SimulationManager.Instance.ClearSim();
        }

        public override void Apply()
        {
            Set(newType, newRootConfiguration, newNodeConfigurations);
        }

        public override void Revert()
        {
            Set(oldType, oldRootConfiguration, oldNodeConfigurations);
        }

        public override bool IsEquivilent()
        {
            // Only the type is compared, so a switch that ends on the same type counts as no
            // change, whatever objects were replaced.
            return oldType == newType;
        }

        public override string GetName()
        {
            return "Physics Chain Configuration Type";
        }
    }
}
