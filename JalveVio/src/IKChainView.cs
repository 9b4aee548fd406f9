/*
 * Shows an IK chain's target as a sphere-collided, highlighted marker. In Animate mode it supplies
 * move or rotate gizmos that drive the chain through an IKTargetTransformGizmo wrapper. Configure
 * builds the model, collider and highlight. The gizmos are made lazily in GetDesiredGizmo and
 * recorded in gizmosToTransformGizmo and allCreatedGizmos. The marker follows the chain's tip
 * point through UpdatePositionToTarget, which jog and undo events trigger and which is skipped
 * while a target gizmo drag has set the dragging flag.
 */
using RTG;
using System.Collections.Generic; 
using System.Linq;
using TMPro;
using UnityEngine; 
using UnityEngine.UI; 
using DG.Tweening; 
using HighlightPlus;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI; 
using JalveVio.Core.Events; 
using JalveVio.Core.Utility; 

public class IKChainView : PartView
{
    /// <summary>
    /// Multiplied by Size.x to scale the rotation gizmo; a Size.x of 2 gives a gizmo scale of
    /// 0.065.
    /// </summary>
    const float ROTATION_SCALE_FACTOR = 0.0325f;

    protected SphereCollider sphereCollider;

    private GameObject viewModel;

    private MoveGizmo moveTargetGizmo;
    private RotationGizmo rotateTargetGizmo;

    private IKModelView iKModelView;


    /// <summary>
    /// Prefab local scale captured once in Configure, so UpdateViewSize multiplies from it instead
    /// of compounding earlier resizes.
    /// </summary>
    private Vector3 originalScale = Vector3.zero;

    private IKChain ikchain;

    /// <summary>
    /// True between PostDragBegin and PostDragEnd of either target gizmo; while set,
    /// UpdatePositionToTarget leaves the marker where the drag put it instead of snapping it to the
    /// tip.
    /// </summary>
    bool dragging = false;

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        viewModel = Instantiate(partSerializationDepot.ikTargetPrefab, modelParent.transform);
        iKModelView = viewModel.GetComponent<IKModelView>();


        originalScale = viewModel.transform.localScale;

        sphereCollider = gameObject.AddComponent<SphereCollider>();
        // Starting radius only; UpdateViewSize at the end of Configure replaces it with Size.x
        // times 0.075.
        sphereCollider.radius = 0.075f;


        // meshRenderers must already be non-null here; unlike the motor views, this adds to the
        // list instead of replacing it.
        meshRenderers.AddRange(gameObject.GetComponentsInChildren<MeshRenderer>().ToList());

        partColliders = new List<Collider>() { sphereCollider };

        highlight.SetRenderers(meshRenderers.ToArray());

        highlight.outlineColor = new Color(255, 221, 0);
        highlight.outlineIndependent = false;
        highlight.outlineVisibility = Visibility.AlwaysOnTop;
        highlight.seeThrough = SeeThroughMode.AlwaysWhenOccluded;

        gameObject.layer = 10;

        // Material properties are pushed and refreshed after the outline and see-through settings
        // so those settings take effect.
        highlight.UpdateMaterialProperties();
        highlight.Refresh();

        UpdateColor();
        UpdateViewSize();

        // Stored for the gizmo wrappers and tip tracking; it is set after UpdateColor and
        // UpdateViewSize, which don't read it.
        ikchain = arguments.part as IKChain;

        iKModelView.SetShowOrientationHint(ikchain.matchTargetRotation);
    }

    public override float GetZoomScale()
    {
        // Fixed at 1, whereas MotorView scales zoom by Size.x.
        return 1f;
    }

    public override int GetNumberOfSizeFields()
    {
        return 1;
    }

    public override bool CanBeSelectedWhileAnimating()
    {
        return true;
    }

    /// <summary>
    /// In Animate mode the move or rotate tool gets this view's own target gizmo, created on first
    /// request; other tools fall through. Past that, the move tool gets no gizmo when the chain has
    /// a tip point, and every other case takes the base choice.
    /// </summary>
    protected override Gizmo GetDesiredGizmo()
    {
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            if (ToolsManager.Instance.activeTool == ToolsManager.Tool.Move)
            {
                if (moveTargetGizmo == null)
                {
                    CreateMoveTargetGizmo();
                }
                return moveTargetGizmo.Gizmo;
            }
            else if (ToolsManager.Instance.activeTool == ToolsManager.Tool.Rotate)
            {
                if (rotateTargetGizmo == null)
                {
                    CreateRotateTargetGizmo();
                }
                return rotateTargetGizmo.Gizmo;
            }
        }


        if (ToolsManager.Instance.activeTool == ToolsManager.Tool.Move && ikchain.TipPoint != null)
        {
            return null;
        }
       


        return base.GetDesiredGizmo();
    }

    /// <summary>
    /// Builds a position-only move gizmo with the plane sliders hidden. It is wrapped in an
    /// IKTargetTransformGizmo bound to the chain, with this object as target and pivot, in local
    /// space.
    /// </summary>
    private void CreateMoveTargetGizmo()
    {
        Gizmo newGizmo = RTGizmosEngine.Get.CreateGizmo();

        moveTargetGizmo = newGizmo.AddBehaviour<MoveGizmo>();
        moveTargetGizmo.LookAndFeel3D.SetDblSliderVisible(PlaneId.XY, false);
        moveTargetGizmo.LookAndFeel3D.SetDblSliderVisible(PlaneId.YZ, false);
        moveTargetGizmo.LookAndFeel3D.SetDblSliderVisible(PlaneId.ZX, false);
        moveTargetGizmo.LookAndFeel3D.SetSliderLineType(GizmoLine3DType.Cylinder);
        moveTargetGizmo.LookAndFeel3D.SetCylinderSliderRadius(0.2f);
        moveTargetGizmo.LookAndFeel3D.SetSliderShadeMode(GizmoShadeMode.Lit);
        moveTargetGizmo.LookAndFeel3D.SetSliderCapShadeMode(GizmoShadeMode.Lit);

        moveTargetGizmo.Use2DModeEnableHotkey = false;

        IKTargetTransformGizmo movementWrapper = moveTargetGizmo.Gizmo.AddBehaviour<IKTargetTransformGizmo>();

        movementWrapper.chain = ikchain;
        movementWrapper.SetTargetObject(gameObject);
        movementWrapper.SetTransformSpace(GizmoSpace.Local);
        movementWrapper.SetTargetPivotObject(gameObject);
        movementWrapper.SetTransformChannelFlags(ObjectTransformGizmo.Channels.Position);

        // Registering the wrapper lets UpdatePositionToTarget find it from activeGizmo and refresh
        // it.
        gizmosToTransformGizmo.Add(moveTargetGizmo.Gizmo, movementWrapper);

        // Starts disabled, and enableHackGizmo ends up holding whichever target gizmo was created
        // last.
        moveTargetGizmo.Gizmo.SetEnabled(false);
        enableHackGizmo = moveTargetGizmo.Gizmo;

        moveTargetGizmo.Gizmo.PostDragBegin += OnTargetDragBegin;
        moveTargetGizmo.Gizmo.PostDragEnd += OnTargetDragEnd;

        allCreatedGizmos.Add(moveTargetGizmo.Gizmo);
    }

    /// <summary>
    /// Uses the same wrapper setup as the move gizmo but on the rotation channel. Scale and hover
    /// tolerance grow with Size.x: a Size.x of 2 gives a scale of 0.065 and a hover eps of 0.0325.
    /// </summary>
    private void CreateRotateTargetGizmo()
    {
        Gizmo newGizmo = RTGizmosEngine.Get.CreateGizmo();

        rotateTargetGizmo = newGizmo.AddBehaviour<RotationGizmo>();

        rotateTargetGizmo.LookAndFeel3D.SetScale(part.Size.x * ROTATION_SCALE_FACTOR);
        rotateTargetGizmo.Settings3D.SetAxisTorusHoverEps(0.01625f  * part.Size.x);//double hover size to make easier to grab
        rotateTargetGizmo.LookAndFeel3D.SetAxisBorderType(GizmoCircle3DBorderType.CylindricalTorus);
        rotateTargetGizmo.LookAndFeel3D.SetAxisCylTorusWidth(0.2f);
        rotateTargetGizmo.LookAndFeel3D.SetAxisCylTorusHeight(0.2f);
        rotateTargetGizmo.LookAndFeel3D.SetShadeMode(GizmoShadeMode.Lit);
        rotateTargetGizmo.LookAndFeel3D.SetMidCapColor(new Color(0f, 0f, 0f, 0.254901983f));
        rotateTargetGizmo.LookAndFeel3D.SetUseZoomFactor(false);
        rotateTargetGizmo.LookAndFeel3D.SetCamLookSliderVisible(false);
        rotateTargetGizmo.LookAndFeel3D.SetMidCapBorderVisible(false);
        rotateTargetGizmo.SetMidCapHoverable(false);


        IKTargetTransformGizmo movementWrapper = rotateTargetGizmo.Gizmo.AddBehaviour<IKTargetTransformGizmo>();
        movementWrapper.chain = ikchain;
        movementWrapper.SetTargetObject(gameObject);
        movementWrapper.SetTransformSpace(GizmoSpace.Local);
        movementWrapper.SetTargetPivotObject(gameObject);
        movementWrapper.SetTransformChannelFlags(ObjectTransformGizmo.Channels.Rotation);

        gizmosToTransformGizmo.Add(rotateTargetGizmo.Gizmo, movementWrapper);

        rotateTargetGizmo.Gizmo.SetEnabled(false);
        enableHackGizmo = rotateTargetGizmo.Gizmo;

        rotateTargetGizmo.Gizmo.PostDragBegin += OnTargetDragBegin;
        rotateTargetGizmo.Gizmo.PostDragEnd += OnTargetDragEnd;
        allCreatedGizmos.Add(rotateTargetGizmo.Gizmo);
    }

    private void OnTargetDragBegin(Gizmo gizmo, int handleId)
    {
        dragging = true;
    }

    private void OnTargetDragEnd(Gizmo gizmo, int handleId)
    {
        dragging = false;
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        // A home transform change copies the tip's world position into the chain's home position
        // and resets the view; it does nothing without a tip view.
        if(baseEvent is UIEvent_PartHomeLocalTransformChanged)
        {

            if(ikchain.TipPoint != null && ikchain.TipPoint.partView != null)
            {
                ikchain.HomeLocalPosition = ikchain.TipPoint.partView.transform.position;

                ResetViewTransformToHomeTransform();
            }
        }
        else if (baseEvent is UIEvent_UndoStackChanged stackArgs)
        {
            // Only reverting a deletion that brought back the tip point or root joint re-aligns
            // the marker, deferred to the next frame; a state matching both queues one call per
            // match.
            if(StudioUndo.CommandStateIsOrContainsType<PartsDeletedCommandState>(stackArgs.commandState) && stackArgs.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
            {
                foreach(PartsDeletedCommandState pstate in StudioUndo.GetCommandStates<PartsDeletedCommandState>(stackArgs.commandState))
                {
                    if(pstate.target == ikchain.TipPoint || pstate.target == ikchain.rootJoint)
                    {
                        DelayedCallManager.Instance.NextFrameCall(() =>
                        {
                            UpdatePositionToTarget();
                        });
                    }
                }
            }
        }
        else if(baseEvent is UIEvent_KeyframeEligableJogBegan)
        {
            UpdatePositionToTarget();
        }
        else if(baseEvent is UIEvent_IKMatchRotationChanged)
        {
            iKModelView.SetShowOrientationHint(ikchain.matchTargetRotation);
        }
        else if(baseEvent is UIEvent_SetModeAnimate && isSelected)
        {
           ShowHandle();
        }
    }

    /// <summary>
    /// Copies the tip point's world position and rotation onto this view, then refreshes the active
    /// gizmo's wrapper so the handle moves with it. It returns early while dragging, when there is
    /// no tip, or in Animate mode when the chain is anim-locked and any gizmo is being dragged.
    /// </summary>
    public void UpdatePositionToTarget()
    {
        if (dragging)
        {
            return;
        }

        if (ikchain.TipPoint == null)
        {
            return;
        }

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate && ikchain.animLocked && RTGizmosEngine.Get.DraggedGizmo != null)
        {
            return;
        }

        transform.position = ikchain.TipPoint.partView.transform.position;
        transform.rotation = ikchain.TipPoint.partView.transform.rotation;

        if (activeGizmo != null)
        {
            gizmosToTransformGizmo[activeGizmo].RefreshPositionAndRotation();
        }
    }


    /// <summary>
    /// After the base clear, this restores the see-through mode that Configure set.
    /// </summary>
    public override void ClearIndicatable(bool isIndicated)
    {
        base.ClearIndicatable(isIndicated);

        highlight.seeThrough = SeeThroughMode.AlwaysWhenOccluded;
        highlight.UpdateMaterialProperties();
    }

    /// <summary>
    /// Tints the see-through highlight and sets each renderer's _Color to the part color before the
    /// base update runs.
    /// </summary>
    public override void UpdateColor()
    {
        highlight.seeThroughTintColor = part.Color;
        highlight.overlay = 0.368f;

        foreach (MeshRenderer meshRenderer in meshRenderers)
        {
            meshRenderer.material.SetColor("_Color", part.Color);//was fine until this specific version of highlight plus, so make sure you test on update
        }

        base.UpdateColor();
    }

    /// <summary>
    /// Scales the model uniformly by Size.x from the stored original scale and matches the collider
    /// radius; Size.x 2 with an original scale of 1 gives a scale of 2 and a radius of 0.15.
    /// </summary>
    public override void UpdateViewSize()
    {
        base.UpdateViewSize();

        viewModel.transform.localScale = new Vector3(part.Size.x * originalScale.x, part.Size.x * originalScale.y, part.Size.x * originalScale.z);
        sphereCollider.radius = part.Size.x * 0.075f;//original is 0.075
    }
}
