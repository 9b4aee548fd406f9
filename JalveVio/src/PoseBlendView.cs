/*
 * Shows a pose blend part by instantiating its model prefab under modelParent, attaching one box
 * collider sized for one or two dimensions, and forwarding color, selection and blend values to
 * the PoseBlendViewPrefab. It listens for single-item part selection. Becoming the sole selected
 * part registers the weight point target views. Losing that status removes the blend's points from
 * the blend-target selection and deregisters the views. A knob drag that selects the part holds
 * back the handle until the drag ends. Drag-and-drop indication locks the knob.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class PoseBlendView : PartView
{
    /// <summary>
    /// These are collider extents in the model's local units, before the uniform Size scale is
    /// applied. One-dimensional blends get a narrow box 55 wide, and two-dimensional ones get a
    /// square.
    /// </summary>
    private Vector3 oneDColliderSize = new Vector3(55f, 250f, 2.5f);
    private Vector3 twoDColliderSize = new Vector3(250f, 250f, 2.5f);

    protected BoxCollider boxCollider;

    private PoseBlendViewPrefab blendView;

    private GameObject viewModel;

    private bool selectionViaDragBegan = false;

    private bool wasSingleSelected = false;

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        // blendView stays null until this point, which is why UpdateColor checks for it.
        viewModel = GameObject.Instantiate(partSerializationDepot.poseBlendModelPrefab, modelParent.transform);
        blendView = viewModel.GetComponent<PoseBlendViewPrefab>();
        blendView.Configure(part as PoseBlend);

        boxCollider = viewModel.AddComponent<BoxCollider>();
        partColliders = new List<Collider> { boxCollider };

        // Clear-clicking starts out matching whether this part is already the only selected item.
        // OnPartSelection keeps it in step after that.
        blendView.MakeClearClickable(StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() == part);

        UpdateColor();
        UpdateViewSize();
        StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnPartSelection;
    }

    private void OnPartSelection(ISelectable selectedItem)
    {
        if (selectedItem == part)
        {
            blendView.RegisterAllPoseTargetViews();
            // wasSingleSelected lets the teardown branch run once after the part stops being the
            // sole selection, not on every later selection change.
            wasSingleSelected = true;
            blendView.MakeClearClickable(true);
        }
        else
        {
            if (wasSingleSelected)
            {
                // This blend's points are removed from the blend-target selection before their
                // views are deregistered, so none of its points stays selected.
                foreach(PoseBlend.PoseBlendWeightPoint weightPoint in (part as PoseBlend).weightPoints)
                {
                    if (StudioSelectionManager.Instance.BlendTargetSelectionSet.ContainsSelectable(weightPoint))
                    {
                        StudioSelectionManager.Instance.BlendTargetSelectionSet.RemoveFromSelection(weightPoint);
                    }
                }
                blendView.DeregisterAllPoseTargetViews();
                wasSingleSelected = false;
                blendView.MakeClearClickable(false);
            }

        }
    }

    protected override void OnDestroy()
    {
        // Both selection-manager calls are skipped when the manager instance is null.
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnPartSelection;
        }
        List<ISelectable> selectables = new List<ISelectable>();
        foreach(PoseBlend.PoseBlendWeightPoint weightPoint in (part as PoseBlend).weightPoints)
        {
            selectables.Add(weightPoint);
        }
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectables(selectables);
        }
        
        base.OnDestroy();
    }

    public override void SetViewSelected()
    {
        base.SetViewSelected();
        blendView.SetSelected();
    }

    public override void SetViewUnselected()
    {
        base.SetViewUnselected();
        blendView.SetUnselected();
    }

    public void UpdateView(DimensionalMovementDriverTarget target, Dictionary<TargetPose,float> poseWeights)
    {
        // An axis with no target value is passed as 0.
        blendView.UpdateView(target.targetMovementX.GetValueOrDefault(), target.targetMovementY.GetValueOrDefault(), poseWeights);
    }

    public override void UpdateViewSize()
    {
        base.UpdateViewSize();

        // The scale is uniform and comes from Size.x alone, which matches the single size field
        // reported by GetNumberOfSizeFields.
        modelParent.transform.localScale = new Vector3(part.Size.x, part.Size.x, part.Size.x);

        UpdateColliderSize();
    }

    private void UpdateColliderSize()
    {
        if ((part as PoseBlend).blendDimensions == PoseBlend.BlendDimensions.OneDimension)
        {
            boxCollider.size = oneDColliderSize;
        }
        else
        {
            boxCollider.size = twoDColliderSize;
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        UIEvent_PoseBlendChangedDimensions dimensionsEvent = baseEvent as UIEvent_PoseBlendChangedDimensions;
        if (dimensionsEvent != null)
        {
            // Only a dimension change on this view's own blend resizes the collider.
            if (dimensionsEvent.poseBlend == part as PoseBlend)
            {
                UpdateColliderSize();
            }
        }
    }

    public void HandleDraggerBegan()
    {
        if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() != part)
        {
            // The flag marks a selection made by the drag itself. While it is set, ShowHandle
            // returns early. HandleDraggerEnded clears the flag and shows the handle once the drag
            // is over. If the part was already selected, nothing changes.
            selectionViaDragBegan = true;
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(part);
        }
    }

    public void HandleDraggerEnded()
    {
        if (selectionViaDragBegan)
        {
            selectionViaDragBegan = false;
            ShowHandle();
        }
    }

    protected override void ShowHandle()
    {
        if(selectionViaDragBegan)
        {
            return;
        }

        base.ShowHandle();
    }

    /// <summary>
    /// This part has detected it is inside a trigger as an indicator during a
    /// drag or drop operation. It is a valid target.
    /// </summary>
    public override void SetValidIndicatable()
    {
        base.SetValidIndicatable();
        // Valid and invalid indication both lock the knob. ClearIndicatable unlocks it whatever
        // the value of isIndicated.
        blendView.LockInteractivity();
    }

    /// <summary>
    /// This part has detected it is inside a trigger as an indicator during a
    /// drag or drop operation. It is an invalid target.
    /// </summary>
    public override void SetInvalidIndicatable()
    {
        base.SetInvalidIndicatable();
        blendView.LockInteractivity();
    }

    /// <summary>
    /// This part is no longer inside a trigger as an indicator during a
    /// drag or drop operation.
    /// </summary>
    public override void ClearIndicatable(bool isIndicated)
    {
        base.ClearIndicatable(isIndicated);
        blendView.UnlockInteractivity();
    }

    public override bool CanBeSelectedWhileAnimating()
    {
        return true;
    }

    public override void UpdateColor()
    {
        if(blendView!=null)
        {
            // Every color modifier on the prefab receives the part's color.
            foreach(ColorModifier modifier in blendView.colorizable)
            {
                modifier.SetColor(part.Color);
            }
        }
    }

    public override int GetNumberOfSizeFields()
    {
        return 1;
    }
}
