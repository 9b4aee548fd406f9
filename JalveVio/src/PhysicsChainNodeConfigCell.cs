/*
 * Drives the settings panel for one joint node of a physics chain, showing either a simple or an
 * advanced layout depending on the chain's configuration type. In advanced mode each numeric field
 * is bound to one property of the node's configuration, together with lambdas that create and
 * capture an undo command state for the edit. The centre-of-mass fields also broadcast an event on
 * every change. Removing the node goes through a confirmation modal and takes every descendant
 * node of the same chain with it.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class PhysicsChainNodeConfigCell : BaseMenu
{
	/// <summary>
	/// Set by Configure; UpdateView and RemoveNode both need it, so Configure must run first.
	/// </summary>
	private PhysicsChainNode node;

	[SerializeField]
	private List<GameObject> advancedObjects = null;
	[SerializeField]
	private List<GameObject> simpleObjects = null;

	[SerializeField]
	private StudioFloatInputField massInput = null;
	[SerializeField]
	private StudioFloatInputField stiffnessInput = null;
	[SerializeField]
	private StudioFloatInputField torqueInput = null;
	[SerializeField]
	private StudioFloatInputField dampingInput = null;
	[SerializeField]
	private StudioFloatInputField frictionInput = null;

	[SerializeField]
	private StudioFloatInputField centerOfMassX = null;
	[SerializeField]
	private StudioFloatInputField centerOfMassY = null;
	[SerializeField]
	private StudioFloatInputField centerOfMassZ = null;

	/// <summary>
	/// The part must be an ArticulationJoint, or the 'as' cast yields null and reading
	/// associatedNode throws.
	/// </summary>
	public void Configure(Part part)
	{
		node = (part as ArticulationJoint).associatedNode;

		UpdateView();
	}

	private void UpdateView()
	{
		// Only the advanced branch binds the input fields; in simple mode they stay unbound and
		// hidden.
		if (node.parentChain.configType == PhysicsChain.ConfigType.Simple)
		{
			foreach (GameObject go in simpleObjects)
			{
				go.SetActive(true);
			}
			foreach (GameObject go in advancedObjects)
			{
				go.SetActive(false);
			}
		}
		else
		{
			foreach (GameObject go in simpleObjects)
			{
				go.SetActive(false);
			}
			foreach (GameObject go in advancedObjects)
			{
				go.SetActive(true);
			}


			// Each binding passes a getter, a setter, a factory for a
			// PhysicsChainNodeConfigurationChanged state on this node, and a callback that casts
			// that state back and calls Capture on it.
			massInput.Configure(() => node.configuration.Mass, (float f) => node.configuration.Mass = f,
			() => new PhysicsChainNodeConfigurationChanged(node),
				(cs, f) => (cs as PhysicsChainNodeConfigurationChanged).Capture());

			stiffnessInput.Configure(() => node.configuration.Stiffness, (float f) => node.configuration.Stiffness = f,
				() => new PhysicsChainNodeConfigurationChanged(node),
				(cs, f) => (cs as PhysicsChainNodeConfigurationChanged).Capture());

			torqueInput.Configure(() => node.configuration.Torque, (float f) => node.configuration.Torque = f,
				() => new PhysicsChainNodeConfigurationChanged(node),
				(cs, f) => (cs as PhysicsChainNodeConfigurationChanged).Capture());

			dampingInput.Configure(() => node.configuration.Damping, (float f) => node.configuration.Damping = f,
				() => new PhysicsChainNodeConfigurationChanged(node),
				(cs, f) => (cs as PhysicsChainNodeConfigurationChanged).Capture());

			frictionInput.Configure(() => node.configuration.Friction, (float f) => node.configuration.Friction = f,
				() => new PhysicsChainNodeConfigurationChanged(node),
				(cs, f) => (cs as PhysicsChainNodeConfigurationChanged).Capture());


			// A single component cannot be written on its own here, so each setter rebuilds the
			// whole Vector3 and keeps the other two components; with (1, 2, 3) and f = 5 on X the
			// result is (5, 2, 3).
			centerOfMassX.Configure(() => node.configuration.CenterOfMass.x,
				(float f) =>
				{
					node.configuration.CenterOfMass =
					new UnityEngine.Vector3(f, node.configuration.CenterOfMass.y, node.configuration.CenterOfMass.z);
					// Announces the new centre of mass for this node on each write, so listeners
					// can react.
					EventsManager.Instance.SendEvent(new UIEvent_PhysicsNodesCenterOfMassUpdated(node));
				},
				() => new PhysicsChainNodeConfigurationChanged(node),
					(cs, f) => (cs as PhysicsChainNodeConfigurationChanged).Capture());

			centerOfMassY.Configure(() => node.configuration.CenterOfMass.y,
				(float f) =>
				{
					node.configuration.CenterOfMass =
					new UnityEngine.Vector3(node.configuration.CenterOfMass.x, f, node.configuration.CenterOfMass.z);
					EventsManager.Instance.SendEvent(new UIEvent_PhysicsNodesCenterOfMassUpdated(node));
				},
				() => new PhysicsChainNodeConfigurationChanged(node),
				(cs, f) => (cs as PhysicsChainNodeConfigurationChanged).Capture());

			centerOfMassZ.Configure(() => node.configuration.CenterOfMass.z, 
				(float f) =>
				{
					node.configuration.CenterOfMass =
					new UnityEngine.Vector3(node.configuration.CenterOfMass.x, node.configuration.CenterOfMass.y, f);
					EventsManager.Instance.SendEvent(new UIEvent_PhysicsNodesCenterOfMassUpdated(node));
				},
				() => new PhysicsChainNodeConfigurationChanged(node),
				(cs, f) => (cs as PhysicsChainNodeConfigurationChanged).Capture());
		}
	}

	public void RemoveNode()
	{

		// Nothing is removed until the user confirms; the lambda runs only on the modal's accept
		// path.
		GenericModalData modal = new GenericModalData("Delete Physics Chain Node?",
				"Are you sure you want to delete this Physics Chain node? All children nodes will be deleted as well.", () =>
				{
					//construct list of nodes to delete: the node first, then its children
					List<PhysicsChainNode> nodesToRemove = new List<PhysicsChainNode>();
					nodesToRemove.Add(node);

					// Walks every descendant part of the joint, not just its direct children.
					List<Part> childParts = PartDepot.Instance.GetAllChildPartsRecursive(node.nodeJoint);
					foreach (Part part in childParts)
					{
						if (part is ArticulationJoint)
						{
							// Parts that are not joints, or joints that have no node in this
							// chain, are skipped, so only this chain's nodes are collected.
							PhysicsChainNode childNode = node.parentChain.GetNodeForPart(part) as PhysicsChainNode;
							if (childNode != null)
							{
								nodesToRemove.Add(childNode);
							}
						}
					}

					// The nodes are removed first and the undo state is registered afterwards with
					// the same list, which has the node itself at index 0.
					SimulationManager.Instance.RemoveNodes(node.parentChain, nodesToRemove);
					StudioUndo.Instance.RegisterCommandState(new PhysicsChainJointsRemoved(nodesToRemove));
				});

		EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modal));
	}
}
