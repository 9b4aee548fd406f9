/*
 * Drives the settings panel for a physics chain's root: the choice between simple and advanced
 * configuration, a strength slider with a read-only summary of the resulting values, and commands
 * to add joints, remove joints or delete the whole chain. Every user action changes the chain,
 * refreshes the affected widgets itself, and then registers an undo command state. HandleEvent
 * catches undo-stack changes other than a fresh registration and redraws the matching widgets, so
 * the panel stays correct after undo and redo. Joint picking uses the part selection set's
 * indication mode, with a hint that offers cancel.
 */
using System;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class PhysicsChainRootConfigCell : BaseMenu
{
	/// <summary>
	/// Set by Configure from the chosen structure; every other method reads the chain through
	/// root.parentChain.
	/// </summary>
	private PhysicsChainRoot root;

	[SerializeField]
	private TMP_Dropdown configTypeDropdown = null;

	[SerializeField]
	private Slider simpleSlider = null;
	[SerializeField]
	private TextMeshProUGUI sliderDescription = null;

	[SerializeField]
	private TextMeshProUGUI detailsStiffnessValue = null;
	[SerializeField]
	private TextMeshProUGUI detailsTorqueValue = null;
	[SerializeField]
	private TextMeshProUGUI detailsDampingValue = null;
	[SerializeField]
	private TextMeshProUGUI detailsMassValue = null;

	[SerializeField]
	private List<GameObject> simpleObjects = null;
	[SerializeField]
	private List<GameObject> advancedObjects = null;
	[SerializeField]
	private JalveVioButton removeJointsButton = null;
	[SerializeField]
	private GameObject noJointsWarning = null;
	[SerializeField]
	private GameObject detailsParent = null;

	[SerializeField]
	private RectTransform rebuildTransform = null;

	/// <summary>
	/// The part must be a Structure, or the cast yields null and reading associatedChainRoot
	/// throws.
	/// </summary>
	public void Configure(Part part)
	{
		root = (part as Structure).associatedChainRoot;

		UpdateView();

		// Simple maps to option 0 and anything else to 1. Unlike SetValueWithoutNotify, assigning
		// value fires the dropdown's change listeners when the value differs.
		configTypeDropdown.value = (root.parentChain.configType == PhysicsChain.ConfigType.Simple) ? 0 : 1;
		UpdateRemoveJointsButton();
		// The base menu's parameterless Configure runs last, after the widgets have been filled
		// in.
		Configure();
	}

	/// <summary>
	/// Option 0 selects Simple; any other index selects Advanced.
	/// </summary>
	public void SetConfigType(int type)
	{
		// The command state is built before the type changes and Capture is called after it, so
		// moving either call across SetConfigType changes what the state records.
		PhysicsChainConfigurationTypeChanged commandState = new PhysicsChainConfigurationTypeChanged(root.parentChain);

		root.parentChain.SetConfigType((type == 0) ? PhysicsChain.ConfigType.Simple : PhysicsChain.ConfigType.Advanced);

		commandState.Capture();
		StudioUndo.Instance.RegisterCommandState(commandState);

		UpdateView();
	}

	private void UpdateView()
	{
		if (root.parentChain.configType == PhysicsChain.ConfigType.Simple)
		{
			foreach (GameObject go in simpleObjects)
			{
				go.SetActive(true);
			}
			foreach (GameObject go in advancedObjects)
			{
				go.SetActive(false);
			}

			UpdateDetails();
			UpdateSlider();
			UpdateSliderDescription();

			// Showing and hiding the object groups changes sizes, so the layout is rebuilt
			// immediately rather than at the end of the frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(rebuildTransform);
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

			LayoutRebuilder.ForceRebuildLayoutImmediate(rebuildTransform);
		}
	}

	/// <summary>
	/// Slider callback: the float is rounded to an int step, for example 2.6 becomes 3, and
	/// Mathf.RoundToInt sends an exact .5 to the even neighbour, so 2.5 becomes 2.
	/// </summary>
	public void SetSimpleConfigValue(float simpleValue)
	{
		PhysicsChainNodeConfigurationChanged commandState = new PhysicsChainNodeConfigurationChanged(root);

		root.configuration.SetConfigForSimpleValue(Mathf.RoundToInt(simpleValue));
		commandState.Capture();

		// The slider itself is not touched here, because the user has just moved it; only the text
		// that depends on the value is refreshed.
		UpdateDetails();
		UpdateSliderDescription();

		// Registered after the UI refresh, with the state captured right after the configuration
		// changed.
		StudioUndo.Instance.RegisterCommandState(commandState);
	}

	private void UpdateSlider()
	{
		simpleSlider.value = root.configuration.simpleValue;
	}

	private void UpdateSliderDescription()
	{
		// Only steps 0 to 4 have a label; any other value leaves the previous text in place.
		switch (root.configuration.simpleValue)
		{
			case 0:
				sliderDescription.text = "Very Weak";
				break;
			case 1:
				sliderDescription.text = "Weak";
				break;
			case 2:
				sliderDescription.text = "Normal";
				break;
			case 3:
				sliderDescription.text = "Strong";
				break;
			case 4:
				sliderDescription.text = "Very Strong";
				break;
		}
	}

	private void UpdateDetails()
	{
		// The values use ToString with the current culture, and units are added only to torque and
		// mass.
		detailsStiffnessValue.text = root.configuration.Stiffness.ToString();
		detailsTorqueValue.text = root.configuration.Torque.ToString() + " N/m";
		detailsDampingValue.text = root.configuration.Damping.ToString();
		detailsMassValue.text = root.configuration.Mass.ToString() + " Kg";
	}

	public void DeleteChain()
	{
		GenericModalData modal = new GenericModalData("Delete Physics Chain?",
				"Are you sure you want to delete this Physics Chain?", () =>
				{
					// Unlike node removal, the undo state is created and registered while the
					// chain still exists, and only then is the chain deleted.
					StudioUndo.Instance.RegisterCommandState(new PhysicsChainDeletedCommandState(root.parentChain));
					SimulationManager.Instance.DeleteChain(root.parentChain);
				});

		EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modal));
	}

	public void AddJoints()
	{
		List<ArticulationJoint> selectableJoints = new List<ArticulationJoint>();
		// Candidates are every joint below the root structure; joints that are already nodes of
		// this chain are then removed from the list.
		foreach (Part part in PartDepot.Instance.GetAllChildPartsRecursive(root.rootStructure))
		{
			if (part is ArticulationJoint)
			{
				selectableJoints.Add(part as ArticulationJoint);
			}
		}

		//remove nodes already added to chain
		foreach (PhysicsChainNode node in root.parentChain.nodes)
		{
			if (selectableJoints.Contains(node.nodeJoint))
			{
				selectableJoints.Remove(node.nodeJoint);
			}
		}

		List<ISelectable> selectables = new List<ISelectable>();
		foreach (ArticulationJoint joint in selectableJoints)
		{
			selectables.Add(joint);
		}

		Action<ISelectable> onSelected = new Action<ISelectable>((ISelectable selected) =>
		{
			EventsManager.Instance.SendEvent(new UIEvent_EndHint());

			// A null selection ends the hint and adds nothing.
			if (selected == null)
			{
				return;
			}

			List<ArticulationJoint> jointsToAdd = new List<ArticulationJoint>();
			jointsToAdd.Add(selected as ArticulationJoint);

			// Walks the ancestors of the picked joint. Ancestor joints with no node in this chain
			// are queued, joints already in the chain are skipped, and the walk stops at the first
			// structure that roots a physics chain. For example, with J3 picked under J2, J1 and
			// then a chain-root structure, and J2 already a node, the list becomes J3, J1.
			List<Part> decendingParts = PartDepot.Instance.GetAllParentsInAscendingOrderOfPart(selected as Part);
			foreach (Part part in decendingParts)
			{
				if (part is ArticulationJoint && root.parentChain.GetNodeForPart((ArticulationJoint)part) == null)
				{//if its a joint taht is not alrady part of a physics chain
					jointsToAdd.Add(part as ArticulationJoint);
				}
				else if (part is Structure && (part as Structure).associatedChainRoot != null)
				{//it is a structure that is also the root of another physics chain, don't cross past it
					break;
				}
			}

			root.parentChain.AddNodes(jointsToAdd);

			//list of nodes
			List<PhysicsChainNode> nodesAdded = new List<PhysicsChainNode>();
			// Nodes are looked up only after AddNodes has created them; each joint gets a
			// hierarchy-change event, then a single aggregate event lists all the added nodes.
			foreach (ArticulationJoint articJoint in jointsToAdd)
			{
				PhysicsChainNode node = root.parentChain.GetNodeForPart(articJoint) as PhysicsChainNode;

				nodesAdded.Add(node);
				EventsManager.Instance.SendEvent(new UIEvent_PartChangedForHierarchy(articJoint));
			}
			EventsManager.Instance.SendEvent(new UIEvent_PhysicsNodesAdded(root.parentChain, nodesAdded));
			UpdateRemoveJointsButton();

			// The undo state is registered last, after the button state reflects the new node
			// count.
			StudioUndo.Instance.RegisterCommandState(new PhysicsChainJointsAdded(nodesAdded));
		});

		Action cancel = () =>
		{
			StudioSelectionManager.Instance.PartSelectionSet.CancelIndication();
		};

		StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(selectables, onSelected, false);
		EventsManager.Instance.SendEvent(new UIEvent_ShowHint("Select a Joint to add to this physics chain.",
			"Select a joint to add to this physics chain. All parent joints (up to the base) of the selected joint will be added as well.", cancel));
	}

	public void RemoveJoints()
	{
		List<ISelectable> selectables = new List<ISelectable>();
		// Only joints that are currently nodes of this chain can be picked.
		foreach (PhysicsChainNode node in root.parentChain.nodes)
		{
			selectables.Add(node.nodeJoint);
		}

		Action<ISelectable> onSelected = new Action<ISelectable>((ISelectable selected) =>
		{
			EventsManager.Instance.SendEvent(new UIEvent_EndHint());

			if (selected == null)
			{
				return;
			}

			//construct list of nodes to delete: selected joint first, then its children
			List<PhysicsChainNode> nodesToRemove = new List<PhysicsChainNode>();
			// The picked node goes first; every descendant joint that has a node in this chain
			// follows.
			nodesToRemove.Add(root.parentChain.GetNodeForPart(selected as ArticulationJoint) as PhysicsChainNode);

			List<Part> childParts = PartDepot.Instance.GetAllChildPartsRecursive(selected as Part);
			foreach (Part part in childParts)
			{
				if (part is ArticulationJoint)
				{
					PhysicsChainNode childNode = root.parentChain.GetNodeForPart(part) as PhysicsChainNode;
					if (childNode != null)
					{
						nodesToRemove.Add(childNode);
					}
				}
			}

			SimulationManager.Instance.RemoveNodes(root.parentChain,nodesToRemove);
			UpdateRemoveJointsButton();
			StudioUndo.Instance.RegisterCommandState(new PhysicsChainJointsRemoved(nodesToRemove));
		});

		Action cancel = () =>
		{
			StudioSelectionManager.Instance.PartSelectionSet.CancelIndication();
		};

		StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(selectables, onSelected, false);
		EventsManager.Instance.SendEvent(new UIEvent_ShowHint("Select a Joint to remove from this physics chain.",
			"Select a joint to remove from this physics chain. All child joints of the selected joint will be removed as well.", cancel));
	}

	/// <summary>
	/// All three widgets follow the node count: with zero nodes the remove button is disabled, the
	/// details are hidden and the warning is shown.
	/// </summary>
	private void UpdateRemoveJointsButton()
	{
		removeJointsButton.desiredInteractableState = root.parentChain.nodes.Count > 0;
		detailsParent.SetActive(root.parentChain.nodes.Count > 0);
		noJointsWarning.SetActive(root.parentChain.nodes.Count == 0);
	}

	/// <summary>
	/// The type checks run as an else-if chain, so a compound command state refreshes only for the
	/// first matching type, in the order added, removed, configuration, type.
	/// </summary>
	public override void HandleEvent(BaseEvent baseEvent)
	{
		base.HandleEvent(baseEvent);

		UIEvent_UndoStackChanged stackChangedEvent = baseEvent as UIEvent_UndoStackChanged;
		if (stackChangedEvent != null)
		{
			if (StudioUndo.CommandStateIsOrContainsType<PhysicsChainJointsAdded>(stackChangedEvent.commandState))
			{
				// A Register change is skipped because the method that registered the state has
				// already refreshed these widgets itself; other change types still redraw.
				if (stackChangedEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
				{
					UpdateRemoveJointsButton();
				}
			}
			else if (StudioUndo.CommandStateIsOrContainsType<PhysicsChainJointsRemoved>(stackChangedEvent.commandState))
			{
				if (stackChangedEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
				{
					UpdateRemoveJointsButton();
				}
			}
			else if (StudioUndo.CommandStateIsOrContainsType<PhysicsChainNodeConfigurationChanged>(stackChangedEvent.commandState))
			{
				if (stackChangedEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
				{
					UpdateSlider();
					UpdateDetails();
				}
			}
			else if (StudioUndo.CommandStateIsOrContainsType<PhysicsChainConfigurationTypeChanged>(stackChangedEvent.commandState))
			{
				if (stackChangedEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
				{
					UpdateView();
				}
			}
		}
	}
}
