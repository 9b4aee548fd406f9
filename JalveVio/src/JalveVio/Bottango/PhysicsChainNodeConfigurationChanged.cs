/*
 * Undo step for editing the values of one physics chain configuration. The constructor keeps the
 * configuration object the node returns and copies its values, and Capture copies them again after
 * the edit. Apply and Revert write one copy's values back into that same object. Each write then
 * clears the simulation and, for a concrete chain node, sends a center-of-mass update event.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango
{
    /// <summary>
    /// Undo step for the values of one chain configuration (a node's, or the root's shared one).
    /// The values are copied when built and again on Capture, after the edit.
    /// </summary>
    public class PhysicsChainNodeConfigurationChanged : BaseSimulationCommandState
    {
        public IPhysicsChainNode node;

        /// <summary>
        /// This is the live object being edited; the snapshots are separate copies, so later edits
        /// leave them unchanged.
        /// </summary>
        private PhysicsChainConfiguration configuration;
        private PhysicsChainConfiguration oldValues;
        private PhysicsChainConfiguration newValues;

        public PhysicsChainNodeConfigurationChanged(IPhysicsChainNode node)
        {
            this.node = node;
            configuration = node.GetChainConfiguration();
            oldValues = Copy(configuration);
            // Until Capture runs, new and old are the same object, so IsEquivilent reports no
            // change.
            newValues = oldValues;
        }

        /// <summary>
        /// Records the configuration's values after the change.
        /// </summary>
        public void Capture()
        {
            newValues = Copy(configuration);
        }

        public override void Apply()
        {
            Write(newValues);
        }

        public override void Revert()
        {
            Write(oldValues);
        }

        public override bool IsEquivilent()
        {
            // A null configuration gives null copies, which count as no change.
            if (oldValues == null || newValues == null)
            {
                return true;
            }
            // Float fields are compared within float tolerance, so a change of only rounding size
            // does not register. simpleValue and CenterOfMass use their own == operators.
            return oldValues.simpleValue == newValues.simpleValue
                && Mathf.Approximately(oldValues.Stiffness, newValues.Stiffness)
                && Mathf.Approximately(oldValues.Torque, newValues.Torque)
                && Mathf.Approximately(oldValues.Damping, newValues.Damping)
                && Mathf.Approximately(oldValues.Mass, newValues.Mass)
                && Mathf.Approximately(oldValues.Friction, newValues.Friction)
                && oldValues.CenterOfMass == newValues.CenterOfMass;
        }

        public override string GetName()
        {
            return "Physics Chain Configuration";
        }

        private void Write(PhysicsChainConfiguration values)
        {
            // Nothing is written when either the live configuration or the given values are null.
            if (configuration == null || values == null)
            {
                return;
            }
            configuration.simpleValue = values.simpleValue;
            configuration.Stiffness = values.Stiffness;
            configuration.Torque = values.Torque;
            configuration.Damping = values.Damping;
            configuration.Mass = values.Mass;
            configuration.Friction = values.Friction;
            configuration.CenterOfMass = values.CenterOfMass;

            SimulationManager.Instance.ClearSim();
            // The event goes only to concrete PhysicsChainNode instances; other IPhysicsChainNode
            // implementations get no event.
            if (node is PhysicsChainNode chainNode)
            {
                EventsManager.Instance.SendEvent(new UIEvent_PhysicsNodesCenterOfMassUpdated(chainNode));
            }
        }

        private static PhysicsChainConfiguration Copy(PhysicsChainConfiguration source)
        {
            if (source == null)
            {
                return null;
            }
            // A field-by-field copy that covers the same seven fields Write sets and IsEquivilent
            // compares.
            return new PhysicsChainConfiguration
            {
                simpleValue = source.simpleValue,
                Stiffness = source.Stiffness,
                Torque = source.Torque,
                Damping = source.Damping,
                Mass = source.Mass,
                Friction = source.Friction,
                CenterOfMass = source.CenterOfMass
            };
        }
    }
}
