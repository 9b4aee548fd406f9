/*
 * Shows one weight point of a pose blend as a tree-view row: the target pose's name plus X and Y
 * fields that move the point within the 0–1 blend space. Configure wires both
 * StudioFloatInputField instances with getter, preview-setter and undo-state closures. Each
 * accepted edit moves the point, sends a weight-point-changed event and re-initializes the blend's
 * pose from its driver's current target. The row registers as the selectable view for its weight
 * point and listens for dimension changes so it can hide the X field in one-dimensional blends.
 * HandleDelete removes the point and records an undo entry.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class PoseBlendSubcell : TonicTreeViewItemView, IEventResponder, ISelectableView
{
	[SerializeField]
	private TMPro.TextMeshProUGUI nameLabel;

	[SerializeField]
	private StudioFloatInputField xMovementInput;

	[SerializeField]
	private StudioFloatInputField yMovementInput;

	/// <summary>
	/// Parent cell; Configure takes the blend from here rather than from the row's data item.
	/// </summary>
	[SerializeField]
	private PoseBlendCell poseBlendCell;

	[SerializeField]
	private GameObject labels1D;

	[SerializeField]
	private GameObject labels2D;

	/// <summary>
	/// Set in Configure; every closure and handler below reads these two fields, so Configure must
	/// run before any input or delete reaches the row.
	/// </summary>
	PoseBlend.PoseBlendWeightPoint weightPoint;
	PoseBlend poseBlend;

	protected void Awake()
	{
		// Registers for dimension-change events; OnDestroy undoes this and also the selection
		// registration made in Configure.
		EventsManager.Instance.RegisterResponder(this, true);
	}

	protected void OnDestroy()
	{
		// Both managers are null-checked because this can run when either instance no longer
		// exists.
		if(EventsManager.Instance != null)
		{
			EventsManager.Instance.RegisterResponder(this, false);
		}

		if(StudioSelectionManager.Instance != null)
		{
			StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectableView(this);
		}
	}

	public override void Configure(TonicTreeViewItem item)
	{
		base.Configure(item);

		weightPoint = (item.data as PoseBlendSubcellDataItem).weightPoint;
		poseBlend = poseBlendCell.poseBlend;

		nameLabel.text = weightPoint.targetPose.Name;

		// Local captured by the X closures: the last applied value, rounded to two decimals
		// (0.4567 becomes 0.46), used to skip the preview setter that the input field calls on
		// every focused frame.
		float lastInputedTextFloatX = (float)Math.Round(weightPoint.position.x, 2);

		xMovementInput.Configure(() =>
		{
			return (float)Math.Round(weightPoint.position.x, 2);
		},

		(float newPos) =>
		{
			// Clamping happens before the comparison, so typing 1.7 is treated as 1, and if the
			// point is already at 1 the call returns without changes.
			newPos = Mathf.Clamp(newPos, 0f, 1f);
			if(Mathf.Approximately(lastInputedTextFloatX, newPos))
			{
				return;
			}

			// Only X changes; Y is read back from the point so the other axis stays put. Listeners
			// are then told, and the pose is rebuilt from the driver's current target.
			poseBlend.ChangeWeightPointPosition(weightPoint.targetPose, new Vector2(newPos, weightPoint.position.y));
			EventsManager.Instance.SendEvent(new UIEvent_PoseBlendWeightPointChanged(poseBlend, new List<PoseBlend.PoseBlendWeightPoint>() { weightPoint }));
			poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
			lastInputedTextFloatX = (float)Math.Round(weightPoint.position.x, 2);
		},

		() =>
		{
			// Called once per focus session, on the first parsed frame and before the preview
			// setter runs. The position passed in is therefore the one from before the edit, and
			// Vector2 is a struct, so later moves do not alter it.
			return new PoseBlendWeightPointModifiedCommandState(poseBlend, weightPoint, weightPoint.position);
		},

		(command, movement) => (command as PoseBlendWeightPointModifiedCommandState).newPosition.x = movement);

		// Resyncs the guard with the model after editing, so a later edit compares against the
		// point's real position, for example after it was moved elsewhere.
		xMovementInput.OnFocusEnd += () =>
		{
			lastInputedTextFloatX = (float)Math.Round(weightPoint.position.x, 2);
		};

		// Y mirrors the X wiring, with its own guard variable captured by its own closures.
		float lastInputedTextFloatY = (float)Math.Round(weightPoint.position.y, 2);

		yMovementInput.Configure(() =>
		{
			return (float)Math.Round(weightPoint.position.y, 2);
		},

		(float newPos) =>
		{
			newPos = Mathf.Clamp(newPos, 0f, 1f);
			if (Mathf.Approximately(lastInputedTextFloatY, newPos))
			{
				return;
			}
			poseBlend.ChangeWeightPointPosition(weightPoint.targetPose, new Vector2(weightPoint.position.x, newPos));
			EventsManager.Instance.SendEvent(new UIEvent_PoseBlendWeightPointChanged(poseBlend, new List<PoseBlend.PoseBlendWeightPoint>() { weightPoint }));
			poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
			lastInputedTextFloatY = (float)Math.Round(weightPoint.position.y, 2);
		},

		() =>
		{
			return new PoseBlendWeightPointModifiedCommandState(poseBlend, weightPoint, weightPoint.position);
		},

		(command, movement) => (command as PoseBlendWeightPointModifiedCommandState).newPosition.y = movement);

		yMovementInput.OnFocusEnd += () =>
		{
			lastInputedTextFloatY = (float)Math.Round(weightPoint.position.y, 2);
		};

		StudioSelectionManager.Instance.BlendTargetSelectionSet.RegisterSelectableView(weightPoint, this);

		UpdateDimensionsVisability();
	}

	public void HandleEvent(BaseEvent baseEvent)
	{
		// Only dimension changes of this row's own blend alter the layout; events for other blends
		// are ignored.
		if(baseEvent is UIEvent_PoseBlendChangedDimensions dimensionsEvent)
		{
			if(dimensionsEvent.poseBlend == poseBlend)
			{
				UpdateDimensionsVisability();
			}
		}
	}
	public void HandleDelete()
	{
		List<TargetPose> targetsToDelete = new List<TargetPose>() { weightPoint.targetPose };
		List<PoseBlend.PoseBlendWeightPoint> deletedPoints = new List<PoseBlend.PoseBlendWeightPoint>() { weightPoint };
		// The index must be read before DeletePoses, because afterwards IndexOf would return -1
		// and the undo state could not restore the point at its old position.
		int removalPoint = poseBlend.weightPoints.IndexOf(weightPoint);

		poseBlend.DeletePoses(targetsToDelete);
		EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseRemoved(poseBlend, deletedPoints));

		StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectables(new List<ISelectable>() { weightPoint });

		// The first dictionary is empty and the second maps the deleted point to its former index;
		// for example, the third point maps to 2.
		StudioUndo.Instance.RegisterCommandState(new PoseBlendPosesChangedCommandState(poseBlend, new Dictionary<PoseBlend.PoseBlendWeightPoint, int>(), new Dictionary<PoseBlend.PoseBlendWeightPoint, int>() { { weightPoint, removalPoint } }));
		// Rebuilds the pose so the remaining weight points take effect at once.
		poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
	}

	private void UpdateDimensionsVisability()
	{
		// One-dimensional blends use only Y, so the X field is hidden; the point's stored X is
		// left untouched.
		if(poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension)
		{
			labels1D.SetActive(true);
			labels2D.SetActive(false);
			xMovementInput.gameObject.SetActive(false);
		}
		else
		{
			labels1D.SetActive(false);
			labels2D.SetActive(true);
			xMovementInput.gameObject.SetActive(true);
		}
	}
	public void SetViewSelected()
	{
	}

	public void SetViewUnselected()
	{
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	/// <summary>
	/// Returns the same weight point that Configure registered, so the selection set can map
	/// between this view and its selectable.
	/// </summary>
	public ISelectable GetSelectable()
	{
		return weightPoint;
	}
}

public class PoseBlendSubcellDataItem : ITreeViewItemData
{
	public PoseBlend.PoseBlendWeightPoint weightPoint;

	/// <summary>
	/// Leaf row: a weight point has no children, and CanReorder also refuses dragging it to a new
	/// position.
	/// </summary>
	public bool CanBeParent()
	{
		return false;
	}

	/// <summary>
	/// Rows are matched by their weight point using ==, which lets the tree view find the existing
	/// row for a point.
	/// </summary>
	public bool IsEquivilent(ITreeViewItemData searchedForData)
	{
		if(searchedForData is PoseBlendSubcellDataItem subcell
			&& subcell.weightPoint == weightPoint)
		{
			return true;
		}

		return false;
	}

	public ISelectable GetSelectable()
	{
		return weightPoint;
	}
	public Dictionary<ISelectable, SelectionSet> GetSelectables()
	{
		Dictionary<ISelectable, SelectionSet> selectables = new Dictionary<ISelectable, SelectionSet>();
		// The selection set used here is the blend-target set that the view registers with.
		selectables.Add(weightPoint, StudioSelectionManager.Instance.BlendTargetSelectionSet);
		return selectables;
	}

	public bool CanReorder()
	{
		return false;
	}

	public PoseBlendSubcellDataItem(PoseBlend.PoseBlendWeightPoint weightPoint)
	{
		this.weightPoint = weightPoint;
	}
}
