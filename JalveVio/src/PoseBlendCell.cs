/*
 * Shows the target poses blended by one PoseBlend as rows in a tree view, and supplies the row
 * views by cloning a hidden template. Adding uses the part selection set's indication mode,
 * limited to target poses that no blend uses yet; deleting uses the Delete or Backspace keys on
 * the blend-target selection. Each edit changes the blend, sends an event, registers an undo
 * command state and re-initialises the pose from the driver's current target. The tree rows are
 * added and removed only in HandleEvent, in response to events for this blend, never directly in
 * the edit paths.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class PoseBlendCell : BaseMenu, ITreeViewViewProvider
{
    [SerializeField]
    private GameObject emptyTemplate = null;
    [SerializeField]
    private TonicTreeView treeView = null;
    [SerializeField]
    private TonicTreeViewItemView cellTemplate = null;
    [SerializeField]
    private JalveVioButton addPoseButton = null;

    [SerializeField]
    private TMPro.TMP_Dropdown dimensionsDropdown = null;

    public PoseBlend poseBlend { get; private set; }

    public void Configure(PoseBlend poseBlend)
    {
        base.Configure();
        this.poseBlend = poseBlend;

        // The template stays inactive so that it never shows as a row itself.
        cellTemplate.gameObject.SetActive(false);

        // The tree shares the blend-target selection set, which Update later reads for deletion,
        // and dragging is turned off.
        treeView.Configure(this, StudioSelectionManager.Instance.BlendTargetSelectionSet);
        treeView.SetCanDrag(false);

        // The placeholder is shown only when the blend has no weight points; otherwise one row is
        // added per point, in list order.
        if (poseBlend.weightPoints.Count > 0)
        {
            emptyTemplate.gameObject.SetActive(false);

            foreach (PoseBlend.PoseBlendWeightPoint point in poseBlend.weightPoints)
            {
                treeView.AddItem(new PoseBlendSubcellDataItem(point), null);
            }
        }
        else
        {
            emptyTemplate.gameObject.SetActive(true);
        }

        // SetValueWithoutNotify updates the dropdown without firing onValueChanged, so loading the
        // value from the blend does not count as a user change.
        dimensionsDropdown.SetValueWithoutNotify((poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension) ? 0 : 1);
    }

    public TonicTreeViewItemView CreateViewForItem(ITreeViewItemData item)
    {
        // Instantiate copies the source's active state, so the template is switched on just long
        // enough to clone it, which makes the new row start active.
        cellTemplate.gameObject.SetActive(true);

        GameObject newCell = GameObject.Instantiate(cellTemplate.gameObject);

        cellTemplate.gameObject.SetActive(false);

        return newCell.GetComponent<TonicTreeViewItemView>();
    }

    public void AddTargetPose()
    {
        StudioSelectionManager.Instance.BlendTargetSelectionSet.ClearSelection();

        // Candidate poses are all target poses minus any that a weight point in any PoseBlend
        // already uses, including this blend.
        List<TargetPose> allTargetPoses = PartDepot.Instance.GetParts<TargetPose>();

        //no duplicate parts
        foreach (PoseBlend otherBlend in PartDepot.Instance.GetParts<PoseBlend>())
        {
            foreach (PoseBlend.PoseBlendWeightPoint point in otherBlend.weightPoints)
            {
                if (allTargetPoses.Contains(point.targetPose))
                {
                    allTargetPoses.Remove(point.targetPose);
                }
            }
        }

        List<ISelectable> selectables = new List<ISelectable>();
        foreach (TargetPose pose in allTargetPoses)
        {
            selectables.Add(pose);
        }

        // The add button stays disabled while the indication is open; both the cancel action and
        // OnIndication turn it back on.
        addPoseButton.desiredInteractableState = false;
        StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(selectables, OnIndication, false);

        Action cancel = () =>
        {
            StudioSelectionManager.Instance.PartSelectionSet.CancelIndication();
            addPoseButton.desiredInteractableState = true;
        };

        EventsManager.Instance.SendEvent(new UIEvent_ShowHint("Select a Target Pose", "Select a target pose to add to this blend.", cancel));
    }

    /// <summary>
    /// Indication callback: a null or non-TargetPose selection skips the add but still closes the
    /// hint and re-enables the button.
    /// </summary>
    private void OnIndication(ISelectable selected)
    {
        if (selected is TargetPose)
        {
            PoseBlend.PoseBlendWeightPoint pointAdded = poseBlend.AddTargetPose(selected as TargetPose);

            // A null result from AddTargetPose means no point was created, so no event and no undo
            // state are sent.
            if (pointAdded != null)
            {
                EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseAdded(poseBlend, pointAdded, poseBlend.weightPoints.IndexOf(pointAdded)));
                // The undo state holds the new point at its index in the added map and an empty
                // removed map.
                StudioUndo.Instance.RegisterCommandState(new PoseBlendPosesChangedCommandState(poseBlend,
                    new Dictionary<PoseBlend.PoseBlendWeightPoint, int>() { { pointAdded, poseBlend.weightPoints.IndexOf(pointAdded) } },
                    new Dictionary<PoseBlend.PoseBlendWeightPoint, int>()));
            }
        }

        EventsManager.Instance.SendEvent(new UIEvent_EndHint());
        addPoseButton.desiredInteractableState = true;

        // Runs on every outcome, so the pose is re-initialised from the driver's current target
        // even when nothing was added.
        poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
    }

    /// <summary>
    /// Index 0 means one dimension; any other index means two. The undo state receives the value as
    /// it is after the change.
    /// </summary>
    public void ChangeDimensions(int val)
    {
        poseBlend.blendDimensions = (val == 0) ? PoseBlend.BlendDimensions.OneDimension : PoseBlend.BlendDimensions.TwoDimension;

        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendChangedDimensions(poseBlend));

        StudioUndo.Instance.RegisterCommandState(new PoseBlendDimensionsChangedCommandState(poseBlend, poseBlend.blendDimensions));

        poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
    }

    public void Update()
    {
        if (!InputFieldSelectionHelper.AnyInputFieldSelected())
        {
            // Ignored while any input field has focus, so typing Backspace into a text field does
            // not delete poses.
            if (UnityEngine.Input.GetKeyDown(KeyCode.Delete) || UnityEngine.Input.GetKeyDown(KeyCode.Backspace))
            {
                List<TargetPose> posesToDelete = new List<TargetPose>();
                List<PoseBlend.PoseBlendWeightPoint> weightPointsToDelete = new List<PoseBlend.PoseBlendWeightPoint>();

                foreach (ISelectable selectable in StudioSelectionManager.Instance.BlendTargetSelectionSet.currentSelection)
                {
                    // Every entry in the blend-target selection must be a weight point, or the
                    // cast yields null and reading targetPose throws.
                    weightPointsToDelete.Add(selectable as PoseBlend.PoseBlendWeightPoint);
                    posesToDelete.Add((selectable as PoseBlend.PoseBlendWeightPoint).targetPose);
                }

                if (posesToDelete.Count > 0)
                {
                    // Indices are recorded before DeletePoses changes the list, and only for
                    // points that belong to this blend; with points [A, B, C] and B and C selected
                    // the map is {B: 1, C: 2}.
                    Dictionary<PoseBlend.PoseBlendWeightPoint, int> priorWeightPointIndices = new Dictionary<PoseBlend.PoseBlendWeightPoint, int>();
                    foreach (PoseBlend.PoseBlendWeightPoint weightPoint in weightPointsToDelete)
                    {
                        if (poseBlend.weightPoints.Contains(weightPoint))
                        {
                            priorWeightPointIndices.Add(weightPoint, poseBlend.weightPoints.IndexOf(weightPoint));
                        }
                    }

                    poseBlend.DeletePoses(posesToDelete);

                    EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseRemoved(poseBlend, weightPointsToDelete));

                    // The deleted points are dropped from the selection set so that they are no
                    // longer selected.
                    StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectables(
                        StudioSelectionManager.Instance.BlendTargetSelectionSet.currentSelection);

                    // The undo state has an empty added map and the recorded prior indices as the
                    // removed map.
                    StudioUndo.Instance.RegisterCommandState(new PoseBlendPosesChangedCommandState(poseBlend,
                        new Dictionary<PoseBlend.PoseBlendWeightPoint, int>(), priorWeightPointIndices));

                    poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
                }
            }
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        UIEvent_PoseBlendTargetPoseAdded addedEvent = baseEvent as UIEvent_PoseBlendTargetPoseAdded;
        if (addedEvent != null && addedEvent.poseBlend == poseBlend)
        {
            // The row is inserted at the index carried by the event, so the tree order matches the
            // blend's list order.
            treeView.AddItem(new PoseBlendSubcellDataItem(addedEvent.weightPoint), null, addedEvent.index);

            if (poseBlend.weightPoints.Count > 0)
            {
                emptyTemplate.gameObject.SetActive(false);
            }
        }

        UIEvent_PoseBlendTargetPoseRemoved removedEvent = baseEvent as UIEvent_PoseBlendTargetPoseRemoved;
        if (removedEvent != null && removedEvent.poseBlend == poseBlend)
        {
            List<ITreeViewItemData> items = new List<ITreeViewItemData>();
            foreach (PoseBlend.PoseBlendWeightPoint weightPoint in removedEvent.weightPoints)
            {
                // Fresh data items that wrap the removed weight points are handed to RemoveItems.
                items.Add(new PoseBlendSubcellDataItem(weightPoint));
            }

            treeView.RemoveItems(items);

            if (poseBlend.weightPoints.Count == 0)
            {
                emptyTemplate.gameObject.SetActive(true);
            }
        }

        UIEvent_PoseBlendChangedDimensions dimensionsChangesEvent = baseEvent as UIEvent_PoseBlendChangedDimensions;
        if (dimensionsChangesEvent != null && dimensionsChangesEvent.poseBlend == poseBlend)
        {
            // Kept in sync without notify, so the dropdown's listeners do not run again when the
            // change comes from an event.
            dimensionsDropdown.SetValueWithoutNotify(dimensionsChangesEvent.poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension ? 0 : 1);
        }

        // The base handler runs after this cell's own handling, whereas the root config cell calls
        // it first.
        base.HandleEvent(baseEvent);
    }
}
