/*
 * Shows one animatable part inside a target pose as a tree-view row, with its name, icon and a
 * single 0–1 movement field. Typing a value jogs the part's driver to that movement and announces
 * the jog with an event. The field displays the movement stored in the pose for that animatable,
 * or the last typed value when none is stored. Editing is enabled only between begin and end
 * set-target-pose events, and HandleDelete hands removal to the parent pose cell.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class TargetPoseAnimatableSubcell : TonicTreeViewItemView, IEventResponder
{
	[SerializeField]
	private TMPro.TextMeshProUGUI nameLabel;

	[SerializeField]
	private StudioFloatInputField onedMovementInput;

	[SerializeField]
	private TargetPoseCell targetPoseCell;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private SerializedIconProvider iconProvider;

	TargetPose targetPose;
	/// <summary>
	/// Taken from the row's data item in Configure, while targetPose comes from the parent cell.
	/// </summary>
	IAnimatable animatable;

	protected void Awake()
	{
		EventsManager.Instance.RegisterResponder(this, true);
	}

	protected void OnDestroy()
	{
		if(EventsManager.Instance != null)
		{
			EventsManager.Instance.RegisterResponder(this, false);
		}
	}

	public override void Configure(TonicTreeViewItem item)
	{
		base.Configure(item);

		animatable = (item.data as TargetPoseAnimatableTreeViewDataItem).animatable;
		targetPose = targetPoseCell.targetPose;

		// Only Part animatables get a name and icon; anything else logs an error and keeps the
		// prefab's label.
		if(animatable is JalveVio.Bottango.Articulation.Part part)
		{
			nameLabel.text = part.Name;
			iconProvider.SetIcon(icon, part);
		}
		else
		{
			Debug.LogError("Weird pose animatable!");
		}

		// The starting value comes from the pose's target for this animatable, or from the
		// driver's current target when the pose has none; the input is wired only for movement
		// targets.
		float lastInputedTextFloat = 0f;
		IAnimatableDriverTarget driverTarget = targetPose.GetTargetForAnimatable(animatable, true);
		if(driverTarget == null)
		{
			driverTarget = animatable.GetAnimatableDriver().GetCurrentTarget();
		}

		if (driverTarget is MovementDriverTarget movementTarget)
		{
			if(driverTarget != null)
			{
				lastInputedTextFloat = (float)Math.Round(((MovementDriverTarget)driverTarget).targetMovement, 2);
			}			

			onedMovementInput.Configure(() =>
			{
				// Re-read on every unfocused frame, so the field follows changes to the pose; when
				// no target is stored, it keeps showing the last typed value.
				IAnimatableDriverTarget driverTarget2 = targetPose.GetTargetForAnimatable(animatable, true);
				if (driverTarget2 != null)
				{
					lastInputedTextFloat = (float)Math.Round(((MovementDriverTarget)driverTarget2).targetMovement, 2);
				}
				return lastInputedTextFloat;
			},

			(float newMovement) =>
			{
				// The input field calls this on every focused frame; repeats of the last applied
				// value return here.
				if (Mathf.Approximately(lastInputedTextFloat, newMovement))
				{
					return;
				}

				// Out-of-range values are clamped; for example, -0.2 jogs to 0.
				newMovement = Mathf.Clamp(newMovement, 0f, 1f);
				List<IAnimatableDriverTarget> listOfDrivers = new List<IAnimatableDriverTarget>();
				IAnimatableDriverTarget newTarget = new MovementDriverTarget(animatable.GetAnimatableDriver(), newMovement);
				listOfDrivers.Add(newTarget);
				// Only the driver is jogged and the jog announced; nothing here writes into
				// targetPose.
				Jogger.SendJog(listOfDrivers);
				EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(listOfDrivers));
				// Records the value as stored on the new target, rounded to two decimals, for the
				// repeat check above.
				lastInputedTextFloat = (float)Math.Round(((MovementDriverTarget)newTarget).targetMovement, 2);
			},

			() =>
			{
				// Returning null means the float field never registers an undo entry for this row;
				// the update action ignores its arguments.
				return null;
			},

			(command, movement) => { });

			
			// After editing, resyncs the last value with the pose so later comparisons use the
			// stored movement.
			onedMovementInput.OnFocusEnd += () =>
			{
				IAnimatableDriverTarget driverTarget2 = targetPose.GetTargetForAnimatable(animatable, true);
				if (driverTarget2 != null)
				{
					lastInputedTextFloat = (float)Math.Round(((MovementDriverTarget)driverTarget2).targetMovement, 2);
				}
			};


			// Initial editability follows the parent cell; later begin and end events override it.
			onedMovementInput.inputField.interactable = targetPoseCell.editingInProgress;
		}
	}

	public void HandleEvent(BaseEvent baseEvent)
	{
		// Not filtered by pose, so every row of this type reacts to each begin or end event.
		if(baseEvent is UIEvent_BeginSetTargetPose)
		{
			onedMovementInput.inputField.interactable = true;
		}
		else if(baseEvent is UIEvent_EndSetTargetPose)
		{
			onedMovementInput.inputField.interactable = false;
		}
	}

	public void HandleDelete()
	{
		// Deletion is delegated to the parent cell, which owns the pose's animatable list.
		targetPoseCell.DeleteAnimatable(new List<IAnimatable>() { animatable });
	}
}

public class TargetPoseAnimatableTreeViewDataItem : ITreeViewItemData
{
	public IAnimatable animatable;

	public bool CanBeParent()
	{
		return false;
	}

	public bool IsEquivilent(ITreeViewItemData searchedForData)
	{
		// Rows are matched by their animatable using ==.
		if(searchedForData is TargetPoseAnimatableTreeViewDataItem animatableTreeItem
			&& animatableTreeItem.animatable == animatable)
		{
			return true;
		}

		return false;
	}

	public ISelectable GetSelectable()
	{
		// Non-Part animatables yield no selectable here and an empty map from GetSelectables.
		if(animatable is Part part)
		{
			return part;
		}
		return null;
	}

	public Dictionary<ISelectable,SelectionSet> GetSelectables()
	{
		Dictionary<ISelectable,SelectionSet> selectables = new Dictionary<ISelectable, SelectionSet>();
		if(animatable is Part part)
		{
			// Parts go to the part selection set rather than the blend-target set.
			selectables.Add(part, StudioSelectionManager.Instance.PartSelectionSet);
		}
		return selectables;
	}

	public bool CanReorder()
	{
		return false;
	}

	public TargetPoseAnimatableTreeViewDataItem(IAnimatable animatable)
	{
		this.animatable = animatable;
	}
}
