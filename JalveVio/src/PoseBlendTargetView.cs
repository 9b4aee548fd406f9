/*
 * Draws one weight point of a pose blend as a draggable marker, colored by how much its target
 * pose contributes. Configure places the marker from the point's normalized position and can
 * register it with the blend-target selection set, keyed by the weight point. SetViewSelected and
 * SetViewUnselected drive the selection tween. The pointer handlers pick the selection. A drag
 * moves this point, shifts the other selected points by the same delta, raises a change event and
 * re-poses the blend. OnBeginDrag and OnEndDrag bracket one undo command state.
 */
using System.Collections.Generic;
using UnityEngine;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine.EventSystems;
using TMPro;
using JalveVio.Core.Transitionable;
using UnityEngine.UI;

public class PoseBlendTargetView : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, ISelectableView
{
    private PoseBlend poseBlend;
    private PoseBlend.PoseBlendWeightPoint weightPoint;

    private PoseBlendViewPrefab blendView;

    public Image outline;
    public Image fill;
    public Image icon;
    public Color outlineOn;
    public Color iconOn;
    public Color outlineOff;
    public Color fillOff;
    public Color iconOff;

    private RectTransform transformRT;

    public RectTransform dragPositionParent;
    public RectTransform anchor0;
    public RectTransform anchor1;

    public TweenedTransitionableObject selectionTween;

    /// <summary>
    /// Created in OnBeginDrag with the point's starting position, completed in OnEndDrag, and null
    /// between drags.
    /// </summary>
    private PoseBlendWeightPointModifiedCommandState modifiedCommandState = null;

    /// <summary>
    /// Set when a press only selected the pose blend part, so that the same gesture cannot also
    /// move the point. It is cleared on pointer up.
    /// </summary>
    private bool ignoreNextDrag = false;

    /// <summary>
    /// Holds the last weight given to UpdateImageWeight, so that UpdateColor can repaint with it.
    /// </summary>
    private float weightForRecoloring;

    public void Configure(PoseBlend poseBlend, PoseBlend.PoseBlendWeightPoint weightPoint, PoseBlendViewPrefab blendView, float targetWeight, bool shouldRegister)
    {
        this.poseBlend = poseBlend;
        this.weightPoint = weightPoint;
        this.blendView = blendView;
        // transformRT must be cached before UpdatePosition runs on the next line.
        transformRT = transform as RectTransform;
        UpdatePosition();
        UpdateImageWeight(targetWeight);
        // An unregistered marker is always hidden. A registered marker mirrors whether its weight
        // point is already selected.
        if (shouldRegister)
        {
            StudioSelectionManager.Instance.BlendTargetSelectionSet.RegisterSelectableView(weightPoint, this);
            if(StudioSelectionManager.Instance.BlendTargetSelectionSet.itemIsSelected(weightPoint))
            {
                selectionTween.Show(animated: true);
            }
            else
            {
                selectionTween.IgnoreNextSetInactive();
                selectionTween.Hide(animated: true);
            }
        }
        else
        {
            selectionTween.IgnoreNextSetInactive();
            selectionTween.Hide(animated: true);
        }
    }

    public void RegisterSelectableView()
    {
        StudioSelectionManager.Instance.BlendTargetSelectionSet.RegisterSelectableView(weightPoint, this);
    }

    public void DeregisterSelectableView()
    {
        StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectableView(this);
    }

    public void UpdatePosition()
    {
        Vector2 pos = transformRT.anchoredPosition;
        // A one-dimensional blend places the marker only along y, between pos1D0 and pos1D1, and
        // keeps the current x. A two-dimensional blend uses both axes between pos2D0 and pos2D1.
        // For example, with pos2D0 at (-100,-100), pos2D1 at (100,100) and a point at (0.5, 0.25),
        // the marker goes to (0, -50).
        if(poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension)
        {
            pos.y = Mathf.Lerp((blendView.pos1D0.transform as RectTransform).anchoredPosition.y, (blendView.pos1D1.transform as RectTransform).anchoredPosition.y, weightPoint.position.y);
        }
        else
        {
            pos.x = Mathf.Lerp((blendView.pos2D0.transform as RectTransform).anchoredPosition.x, (blendView.pos2D1.transform as RectTransform).anchoredPosition.x, weightPoint.position.x);
            pos.y = Mathf.Lerp((blendView.pos2D0.transform as RectTransform).anchoredPosition.y, (blendView.pos2D1.transform as RectTransform).anchoredPosition.y, weightPoint.position.y);
        }
        transformRT.anchoredPosition = pos;
    }

    public void UpdateColor()
    {
        UpdateImageWeight(weightForRecoloring);
    }

    public void UpdateImageWeight(float weight)
    {
        // Weight 0 gives the off colors and weight 1 gives the on colors, with the fill taking the
        // target pose's own color. Weight 0.5 lands halfway between the two.
        outline.color = Color.Lerp(outlineOff, outlineOn, weight);
        fill.color = Color.Lerp(fillOff, weightPoint.targetPose.Color, weight);
        icon.color = Color.Lerp(iconOff, iconOn, weight);
        weightForRecoloring = weight;
    }



    public void OnPointerDown(PointerEventData eventData)
    {
        //if not already the selected part, select it and block future drag

        //otherwise:
        //if holding command or control, toggle selection
        //if holding shift, add to selection
        //if not already selected, single select

        if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() != poseBlend)
        {
            StudioSelectionManager.Instance.PartSelectionSet.SetSelection(poseBlend);
            ignoreNextDrag = true;
        }
        else if(Input.GetKey(KeyCode.LeftCommand)|| Input.GetKey(KeyCode.RightCommand)|| Input.GetKey(KeyCode.LeftControl)|| Input.GetKey(KeyCode.RightControl))
        {
            if(StudioSelectionManager.Instance.BlendTargetSelectionSet.itemIsSelected(weightPoint))
            {
                StudioSelectionManager.Instance.BlendTargetSelectionSet.RemoveFromSelection(weightPoint);
            }
            else
            {
                StudioSelectionManager.Instance.BlendTargetSelectionSet.AddToSelection(weightPoint);
            }            
        }
        else if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            StudioSelectionManager.Instance.BlendTargetSelectionSet.AddToSelection(weightPoint);
        }
        else if(!StudioSelectionManager.Instance.BlendTargetSelectionSet.itemIsSelected(weightPoint))
        {
            StudioSelectionManager.Instance.BlendTargetSelectionSet.SetSelection(weightPoint);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        ignoreNextDrag = false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {        
        // The position is captured before any OnDrag has moved the point, so the command state
        // holds the pre-drag position.
        modifiedCommandState = new PoseBlendWeightPointModifiedCommandState(poseBlend, weightPoint, weightPoint.position);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (ignoreNextDrag)
        {
            //part was just selected, make sure to ignore the next drag
            return;
        }

        // Points move only in Configure mode and only while this blend is the only selected part.
        if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Configure)
        {
            return;
        }

        if (StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() != poseBlend)
        {
            return;
        }

        Vector2 movement = Vector2.zero;
        Vector2 draggedPosScreenPos = eventData.position;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(dragPositionParent, draggedPosScreenPos, CameraControl.Instance.GetCamera(), out movement);
        movement.x = Mathf.Clamp(movement.x, anchor0.anchoredPosition.x, anchor1.anchoredPosition.x);
        movement.y = Mathf.Clamp(movement.y, anchor0.anchoredPosition.y, anchor1.anchoredPosition.y);
        // Uses the same normalization as the knob dragger: the pointer becomes a 0–1 pair relative
        // to anchor0 and anchor1, clamped to the box.
        Vector2 revisedMovement = new Vector2(Mathf.InverseLerp(anchor0.anchoredPosition.x, anchor1.anchoredPosition.x, movement.x),
                                              Mathf.InverseLerp(anchor0.anchoredPosition.y, anchor1.anchoredPosition.y, movement.y));

        Vector2 startingPosition = weightPoint.position;
        poseBlend.ChangeWeightPointPosition(weightPoint.targetPose, revisedMovement);

        // The delta is taken from the position that ChangeWeightPointPosition actually left, not
        // from revisedMovement. Each OnDrag call measures from the position at that moment, so the
        // delta covers one event, not the whole drag.
        Vector2 adjustment = weightPoint.position - startingPosition;

        //now apply the same adjustment to anything that might be dragged
        List<ISelectable> currentSelection = StudioSelectionManager.Instance.BlendTargetSelectionSet.currentSelection;
        List<PoseBlend.PoseBlendWeightPoint> weightPointsAdjusted = new List<PoseBlend.PoseBlendWeightPoint>();
        weightPointsAdjusted.Add(weightPoint);
        foreach (ISelectable selectable in currentSelection)
        {
            // Every item in the blend-target selection is treated as a weight point. The local
            // name shadows the field, so the dragged point is compared through this.weightPoint.
            PoseBlend.PoseBlendWeightPoint weightPoint = selectable as PoseBlend.PoseBlendWeightPoint;
            if(weightPoint == this.weightPoint)
            {
                continue;
            }

            // For example, if the dragged point moved from (0.2, 0.5) to (0.3, 0.5), a selected
            // point at (0.6, 0.4) is asked to go to (0.7, 0.4).
            Vector2 newPos = weightPoint.position + adjustment;
            poseBlend.ChangeWeightPointPosition(weightPoint.targetPose, newPos);
            weightPointsAdjusted.Add(weightPoint);
        }

        // The event lists the dragged point first, then every other selected point that moved with
        // it.
        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendWeightPointChanged(poseBlend, weightPointsAdjusted));

        //put the animated part model in the right place
        poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, false, true);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Stores where the point ended up and hands the completed state to StudioUndo. Clearing
        // the field readies it for the next drag.
        modifiedCommandState.newPosition = weightPoint.position;
        StudioUndo.Instance.RegisterCommandState(modifiedCommandState);
        modifiedCommandState = null;
    }

    public void SetViewSelected()
    {
        selectionTween.Show();
    }

    public void SetViewUnselected()
    {
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide();
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public ISelectable GetSelectable()
    {
        // The weight point is the key this view is registered under in the blend-target selection
        // set.
        return weightPoint;
    }
}
