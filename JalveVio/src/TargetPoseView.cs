/*
 * Part view for a target pose. It spawns the pose prefab under a billboard that faces the studio
 * camera, with a flat box collider scaled by Size.x. It listens for single-item part selection:
 * when the selected item is a pose blend that uses this pose, it registers a selectable wrapper
 * for the matching weight point in the blend-target selection set. Selecting that weight point
 * then highlights this view through the model. When the selection no longer matches, it
 * deregisters the wrapper. Selection, color, size and indication calls are forwarded to the view
 * model after the base class handles them.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class TargetPoseView : JalveVio.Bottango.ArticulationView.PartView
{
    GameObject viewObject;
    BoxCollider boxCollider;
    TargetPoseViewModel poseViewModel;

    TargetPose targetPose;

    BlendTargetViewSelectableView blendTargetViewSelectable;

    public override void Configure(PartSpawnArguments arguments)
    {
        targetPose = arguments.part as TargetPose;
        // The prefab is spawned under modelParent, so the billboard added next turns it toward the
        // camera.
        viewObject = GameObject.Instantiate(partSerializationDepot.targetPosePrefab, modelParent.transform);

        modelParent.gameObject.AddComponent<StudioBillboard>().target = CameraControl.Instance.GetCamera().transform;

        boxCollider = viewObject.AddComponent<BoxCollider>();
        // Flat 50 × 50 × 1 box; UpdateViewSize rescales it with the pose size.
        boxCollider.size = new Vector3(50, 50, 1);


        // Colliders and the selection listener are set up before base.Configure runs.
        partColliders = new List<Collider>() { boxCollider};

        poseViewModel = viewObject.GetComponent<TargetPoseViewModel>();
        poseViewModel.Configure(targetPose);

        StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnSinglePartSelection;

        base.Configure(arguments);
    }

    /// <summary>
    /// Unsubscribes from selection changes when the selection manager still exists.
    /// </summary>
    protected override void OnDestroy()
    {
        if(StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnSinglePartSelection;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// A null or non-blend selection leaves weightPoint null and takes the deregister path below.
    /// </summary>
    void OnSinglePartSelection(ISelectable selectedItem)
    {
        PoseBlend.PoseBlendWeightPoint weightPoint = null;

        if (selectedItem is PoseBlend)
        {
            foreach (PoseBlend.PoseBlendWeightPoint blendPoint in (selectedItem as PoseBlend).weightPoints)
            {
                if (blendPoint.targetPose == part)
                {
                    weightPoint = blendPoint;
                    break;
                }
            }
        }

        if (weightPoint != null)
        {
            // A fresh wrapper is created and registered for each matching selection.
            blendTargetViewSelectable = new BlendTargetViewSelectableView(this, weightPoint);
            StudioSelectionManager.Instance.BlendTargetSelectionSet.RegisterSelectableView(weightPoint, blendTargetViewSelectable);
        }
        else
        {
            // The blend highlight is cleared only if the part itself is not selected, so a direct
            // part selection keeps its look.
            if (blendTargetViewSelectable != null)
            {
                StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectableView(blendTargetViewSelectable);
                if (!isSelected)
                {
                    SetViewUnselected();
                }
                blendTargetViewSelectable = null;
            }
        }
    }

    public override float GetZoomScale()
    {
        return 1;
    }

    public override int GetNumberOfSizeFields()
    {
        return 1;
    }

    public override bool HasUserFacingColor()
    {
        return true;
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        // The handle is hidden while a target pose is being set, and shown again afterwards only
        // if this part is selected.
        if(baseEvent is UIEvent_BeginSetTargetPose)
        {
            HideHandle();
        }
        else if (baseEvent is UIEvent_EndSetTargetPose)
        {
            if (isSelected)
            {
                ShowHandle();
            }
        }
        else if (baseEvent is UIEvent_PoseBlendTargetPoseAdded || baseEvent is UIEvent_PoseBlendTargetPoseRemoved)
        {
            // Adding or removing a blend pose can change whether the current selection contains
            // this pose, so the selection is re-evaluated.
            OnSinglePartSelection(StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected());
        }
        // The base handler runs after every branch, including unmatched events.
        base.HandleEvent(baseEvent);
    }

    public override void SetViewSelected()
    {
        base.SetViewSelected();
        poseViewModel.SetSelected();
    }

    public override void SetViewUnselected()
    {
        base.SetViewUnselected();
        poseViewModel.SetUnselected();
    }

    public void SelectViaBlendTargetSelection()
    {
        poseViewModel.SetSelected();
    }

    /// <summary>
    /// Keeps the selected look while the part itself is selected in the part selection set.
    /// </summary>
    public void DeselectViaBlendTargetSelection()
    {
        if (!StudioSelectionManager.Instance.PartSelectionSet.itemIsSelected(part))
        {
            poseViewModel.SetUnselected();
        }
    }

    public override void UpdateColor()
    {
        base.UpdateColor();
        poseViewModel.UpdateStartingColor(targetPose.Color);
    }

    public override void UpdateViewSize()
    {
        base.UpdateViewSize();
        poseViewModel.UpdateSize();
        // For example, a Size.x of 2 gives a 100 × 100 × 1 collider.
        boxCollider.size = new Vector3(50 * targetPose.Size.x, 50 * targetPose.Size.x, 1);
    }

    public override void SetValidIndicatable()
    {
        base.SetValidIndicatable();

        poseViewModel.SetValidIndicatable();
    }

    public override void SetInvalidIndicatable()
    {
        base.SetInvalidIndicatable();
        poseViewModel.SetInvalidIndicatable();
    }

    public override void ClearIndicatable(bool isIndicated)
    {
        base.ClearIndicatable(isIndicated);
        poseViewModel.ClearIndicatable(isIndicated);
    }

    /// <summary>
    /// Adapter that lets a blend weight point be selected through this view: its selectable is the
    /// weight point, and selecting or deselecting it calls back into TargetPoseView.
    /// </summary>
    class BlendTargetViewSelectableView : ISelectableView
    {
        public TargetPoseView poseView;
        public PoseBlend.PoseBlendWeightPoint weightPoint;

        public GameObject GetGameObject()
        {
            return poseView.gameObject;
        }

        public ISelectable GetSelectable()
        {
            return weightPoint;
        }

        public void SetViewSelected()
        {
            poseView.SelectViaBlendTargetSelection();
        }

        public void SetViewUnselected()
        {
            poseView.DeselectViaBlendTargetSelection();
        }

        public BlendTargetViewSelectableView(TargetPoseView poseView, PoseBlend.PoseBlendWeightPoint weightPoint)
        {
            this.poseView = poseView;
            this.weightPoint = weightPoint;
        }
    }
}
