/*
 * Shows a pose blend's control panel in world space: a slider for one-dimensional blends or a 2D
 * dragger for two-dimensional ones, plus one spawned marker view per weight point, each shaded by
 * its weight. Configure must run first; it binds the blend, registers for events and spawns the
 * markers from the weights at the driver's current target. User input returns through OnSlide,
 * JogToTarget, BeginExpress and EndExpress, which jog the blend's driver and announce the gesture.
 * UpdateView pushes the driver's state back into the controls without firing them again.
 * HandleEvent keeps the marker dictionary in step as weight points, dimensions, poses and colors
 * change.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using TMPro;
using RTG;
using UnityEngine;
using UnityEngine.UI;

public class PoseBlendViewPrefab : MonoBehaviour, IEventResponder
{
    public PoseBlend poseBlend;
    public Canvas canvas;
    public GraphicRaycaster raycaster;
    public  TransitionableObject selectionTween;
    public GameObject oneDParent;
    public GameObject twoDParent;
    public RectTransform pos1D0;
    public RectTransform pos1D1;
    public RectTransform pos2D0;
    public RectTransform pos2D1;
    public Slider oneDSlider;
    public PoseBlend2DDragger twoDDragger;

    public GameObject weightPointTemplate1D;
    public GameObject weightPointTemplate2D;

    public List <Graphic> clearClickables;
    public List<ColorModifier> colorizable;

    /// <summary>
    /// Set by RegisterAllPoseTargetViews and cleared by DeregisterAllPoseTargetViews; it is passed
    /// to every marker created later, so new markers match the current registration state.
    /// </summary>
    bool shouldRegister = false;

    /// <summary>
    /// One marker view per weight point. The handlers below index it directly, so a weight point
    /// without an entry throws KeyNotFoundException.
    /// </summary>
    Dictionary<PoseBlend.PoseBlendWeightPoint, PoseBlendTargetView> spawnedPoints = new Dictionary<PoseBlend.PoseBlendWeightPoint, PoseBlendTargetView>();

    public void Configure(PoseBlend poseBlend)
    {
        this.poseBlend = poseBlend;
        // Gives the canvas the studio camera, which Unity uses for pointer raycasts on a
        // world-space or camera-space canvas.
        canvas.worldCamera = CameraControl.Instance.GetCamera();

        // Starts unselected: the selection tween is told to skip its next set-inactive step and is
        // then hidden.
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide(false);

        // From here on HandleEvent can be called; OnDestroy undoes this registration.
        EventsManager.Instance.RegisterResponder(this);

        // The templates stay inactive; AddTargetView turns one on only for the moment it is
        // cloned.
        weightPointTemplate1D.gameObject.SetActive(false);
        weightPointTemplate2D.gameObject.SetActive(false);

        // Weight of each target pose at the driver's current target. Every weight point's pose
        // must be a key here, or the lookup in the loop below throws.
        Dictionary<TargetPose, float> poseWeights = (poseBlend.GetAnimatableDriver() as PoseBlendAnimatableDriver).GetWeightsOfTargetPosesForDriverTarget(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget);

        // Shows the slider group for one dimension and the dragger group for two.
        oneDParent.SetActive(poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension);
        twoDParent.SetActive(poseBlend.blendDimensions == PoseBlend.BlendDimensions.TwoDimension);
        
        foreach (PoseBlend.PoseBlendWeightPoint weightPoint in poseBlend.weightPoints)
        {
            AddTargetView(weightPoint, poseWeights[weightPoint.targetPose]);
        }

        twoDDragger.Configure(poseBlend, this);
    }

    void OnDestroy()
    {
        // Skips deregistration when no events manager instance exists any more.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void Update()
    {
        // Rechecked every frame: the canvas takes no pointer raycasts while any gizmo is hovered,
        // so a click on a gizmo is not also taken by the blend UI.
        raycaster.enabled = !RTGizmosEngine.Get.IsAnyGizmoHovered;
    }

    public void SetSelected()
    {
        selectionTween.Show();
    }

    public void SetUnselected()
    {
        // Same skip-then-hide pair as in Configure, here with Hide's default argument.
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide();
    }

    /// <summary>
    /// Clones the template that matches the blend's dimensions beside that template, configures the
    /// clone with the given weight and the current registration flag, and records it. Adding the
    /// same weight point twice throws, since Dictionary.Add rejects duplicate keys.
    /// </summary>
    void AddTargetView(PoseBlend.PoseBlendWeightPoint weightPoint, float targetWeight)
    {
        if(poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension)
        {
            // The template is made active only so that the clone starts active, and is deactivated
            // again right after so the template itself never shows.
            weightPointTemplate1D.gameObject.SetActive(true);
            GameObject newView = Instantiate(weightPointTemplate1D.gameObject, weightPointTemplate1D.transform.parent);
            PoseBlendTargetView targetView = newView.GetComponent<PoseBlendTargetView>();
            targetView.Configure(poseBlend, weightPoint, this, targetWeight, shouldRegister);
            spawnedPoints.Add(weightPoint, targetView);
            weightPointTemplate1D.gameObject.SetActive(false);
        }
        else
        {
            weightPointTemplate2D.gameObject.SetActive(true);
            GameObject newView = Instantiate(weightPointTemplate2D.gameObject, weightPointTemplate2D.transform.parent);
            PoseBlendTargetView targetView = newView.GetComponent<PoseBlendTargetView>();
            targetView.Configure(poseBlend, weightPoint, this, targetWeight, shouldRegister);
            spawnedPoints.Add(weightPoint, targetView);
            weightPointTemplate2D.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each branch reacts only to events about this view's blend, except parts destroyed and color
    /// changes, which are matched by target pose.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_PoseBlendTargetPoseAdded poseBlendTargetPoseAddedEvent)
        {
            if (poseBlendTargetPoseAddedEvent.poseBlend == poseBlend)
            {
                // Weights are reread after the blend gained a pose, so the new marker starts with
                // its current weight.
                Dictionary<TargetPose, float> poseWeights = (poseBlend.GetAnimatableDriver() as PoseBlendAnimatableDriver).GetWeightsOfTargetPosesForDriverTarget(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget);
                AddTargetView(poseBlendTargetPoseAddedEvent.weightPoint, poseWeights[poseBlendTargetPoseAddedEvent.weightPoint.targetPose]);
                foreach (TargetPose blendTargetPose in poseWeights.Keys)
                {
                    spawnedPoints[poseBlendTargetPoseAddedEvent.weightPoint].UpdateImageWeight(poseWeights[poseBlendTargetPoseAddedEvent.weightPoint.targetPose]);
                }
            }
        }
        else if (baseEvent is UIEvent_PoseBlendWeightPointChanged weightPointChangedEvent)
        {
            if (weightPointChangedEvent.poseBlend == poseBlend)
            {
                // For each moved weight point, the marker is repositioned and then reshaded from
                // freshly read weights.
                foreach (PoseBlend.PoseBlendWeightPoint changedPoint in weightPointChangedEvent.weightPoints)
                {
                    spawnedPoints[changedPoint].UpdatePosition();

                    Dictionary<TargetPose, float> poseWeights = (poseBlend.GetAnimatableDriver() as PoseBlendAnimatableDriver).GetWeightsOfTargetPosesForDriverTarget(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget);

                    foreach (TargetPose blendTargetPose in poseWeights.Keys)
                    {
                        spawnedPoints[changedPoint].UpdateImageWeight(poseWeights[changedPoint.targetPose]);
                    }
                }
            }
        }
        else if (baseEvent is UIEvent_PoseBlendChangedDimensions changedDimensionEvent)
        {
            if (changedDimensionEvent.poseBlend == poseBlend)
            {
                oneDParent.SetActive(poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension);
                twoDParent.SetActive(poseBlend.blendDimensions == PoseBlend.BlendDimensions.TwoDimension);

                // A dimension switch needs the other template, so every marker is deregistered and
                // destroyed. The dictionary is then replaced and the markers are respawned from
                // the blend's weight points.
                foreach (PoseBlend.PoseBlendWeightPoint weightPoint in spawnedPoints.Keys)
                {
                    spawnedPoints[weightPoint].DeregisterSelectableView();
                    Destroy(spawnedPoints[weightPoint].gameObject);
                }

                spawnedPoints = new Dictionary<PoseBlend.PoseBlendWeightPoint, PoseBlendTargetView>();

                Dictionary<TargetPose, float> poseWeights = (poseBlend.GetAnimatableDriver() as PoseBlendAnimatableDriver).GetWeightsOfTargetPosesForDriverTarget(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget);

                foreach (PoseBlend.PoseBlendWeightPoint weightPoint in poseBlend.weightPoints)
                {
                    AddTargetView(weightPoint, poseWeights[weightPoint.targetPose]);
                }
            }
        }
        else if (baseEvent is UIEvent_PoseBlendTargetPoseRemoved poseBlendTargetPoseRemovedEvent)
        {
            if (poseBlendTargetPoseRemovedEvent.poseBlend == poseBlend)
            {
                // Only the markers named by the event are removed, and each of them must exist in
                // the dictionary.
                foreach (PoseBlend.PoseBlendWeightPoint weightPoint in poseBlendTargetPoseRemovedEvent.weightPoints)
                {
                    spawnedPoints[weightPoint].DeregisterSelectableView();
                    Destroy(spawnedPoints[weightPoint].gameObject);
                    spawnedPoints.Remove(weightPoint);
                }
            }
        }
        else if (baseEvent is UIEvent_PartsDestroyed partsDestroyedEvent)
        {
            // Matches are collected first and removed afterwards, because removing from
            // spawnedPoints while enumerating its keys throws InvalidOperationException.
            List<PoseBlend.PoseBlendWeightPoint> toRemove = new List<PoseBlend.PoseBlendWeightPoint>();
            foreach (Part part in partsDestroyedEvent.parts)
            {
                if (part is TargetPose targetPose)
                {
                    foreach (PoseBlend.PoseBlendWeightPoint weightPoint in spawnedPoints.Keys)
                    {
                        // The break stops at the first marker with this pose, so at most one
                        // marker is removed per destroyed pose.
                        if (weightPoint.targetPose == targetPose)
                        {
                            toRemove.Add(weightPoint);
                            break;
                        }
                    }
                }
            }

            foreach (PoseBlend.PoseBlendWeightPoint weightPoint in toRemove)
            {
                spawnedPoints[weightPoint].DeregisterSelectableView();
                Destroy(spawnedPoints[weightPoint].gameObject);
                spawnedPoints.Remove(weightPoint);
            }
        }
        else if (baseEvent is UIEvent_PartChangedColor changedColorEvent)
        {
            // Only color changes of target poses matter; every marker that uses the changed pose
            // recolors.
            if (changedColorEvent.part is TargetPose poseChanging)
            {
                foreach (PoseBlend.PoseBlendWeightPoint weightPoint in spawnedPoints.Keys)
                {
                    if(weightPoint.targetPose == (TargetPose)changedColorEvent.part)
                    {
                        spawnedPoints[weightPoint].UpdateColor();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called when a drag starts. The blend's part view is told first, then any selected blend
    /// targets are cleared, and then the began-express event goes out.
    /// </summary>
    public void BeginExpress()
    {
        (poseBlend.partView as PoseBlendView).HandleDraggerBegan();
        
        // If any pose targets are selected, we need to deselect them.
        StudioSelectionManager.Instance.BlendTargetSelectionSet.ClearSelection();

        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendBeganExpress(poseBlend));
    }

    /// <summary>
    /// Counterpart to BeginExpress, called when the drag ends.
    /// </summary>
    public void EndExpress()
    {
        (poseBlend.partView as PoseBlendView).HandleDraggerEnded();

        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendEndExpress(poseBlend));
    }

    /// <summary>
    /// Moves the blend's driver to (x, y). A null x keeps the current target's X, or 0 if that is
    /// unset. By default the jog is instant and uncurved.
    /// </summary>
    public void JogToTarget(float? x, float y)
    {
        if (!x.HasValue)
        {
            x = ((poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget)).targetMovementX.GetValueOrDefault();
        }

        DimensionalMovementDriverTarget dimensionalPoseBlendDriverTarget = new DimensionalMovementDriverTarget(poseBlend.GetAnimatableDriver(), x.GetValueOrDefault(), y);

        // This list is kept for the keyframe event sent below, even when jogParams.targets is
        // replaced later on.
        List<IAnimatableDriverTarget> animatablesToJog = new List<IAnimatableDriverTarget>() { dimensionalPoseBlendDriverTarget };

        Jogger.JogParams jogParams = new Jogger.JogParams(animatablesToJog);
        jogParams.curved = false;
        jogParams.instant = true;
        bool needsUnlock = false;

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            //if the current driver has no track or a track with no keyframes, move all subanimatables
            BotAnimationTrack driverAnimationTrack = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(poseBlend);
            // In this case the jog is curved and timed instead of instant. The slider and dragger
            // stay locked until the jog's onComplete callback unlocks them, whatever its completed
            // flag says.
            if (driverAnimationTrack == null || driverAnimationTrack.GetAllKeyframes().Count == 0)
            {
                needsUnlock = true;
                jogParams.curved = true;
                jogParams.instant = false;
                LockInteractivity();
                jogParams.onComplete += (completed) => UnlockInteractivity() ;

                // The blend target is marked to ignore its subanimatables and siblings, while its
                // sub-animatable targets are added explicitly to the target list after it.
                jogParams.animatablesToIgnoreSubanimatablesAndSiblings.Add(dimensionalPoseBlendDriverTarget);
                
                List<IAnimatableDriverTarget> animatables = new List<IAnimatableDriverTarget>() { dimensionalPoseBlendDriverTarget };
                animatables.AddRange(poseBlend.GetAnimatableDriver().GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(dimensionalPoseBlendDriverTarget, true));
                jogParams.targets = animatables;
            }
        }

        Jogger.SendJog(jogParams);

        // Jogger.locked is true only while the keyframe-eligible event is sent, and only in the
        // curved case; it is cleared afterwards either way.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            if (needsUnlock)
            {
                Jogger.locked = true;
            }
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(animatablesToJog));
            Jogger.locked = false;
        }
    }

    /// <summary>
    /// Slider callback: the slider value becomes Y and X stays at the driver's current value. For
    /// example, slider 0.7 with current X 0.2 jogs to (0.2, 0.7).
    /// </summary>
    public void OnSlide(float val)
    {
        JogToTarget(null, val);
    }

    /// <summary>
    /// Writes the driver's state into the controls; the 1D slider uses only y.
    /// SetValueWithoutNotify keeps the slider from firing OnSlide and jogging again. Every pose in
    /// poseWeights needs a weight point with a spawned marker.
    /// </summary>
    public void UpdateView(float x, float y, Dictionary<TargetPose, float> poseWeights)
    {
        if (poseBlend.blendDimensions == PoseBlend.BlendDimensions.OneDimension)
        {
            oneDSlider.SetValueWithoutNotify(y);
        }
        else
        {
            twoDDragger.UpdatePosition(new Vector2(x, y));
        }

        foreach (TargetPose blendTargetPose in poseWeights.Keys)
        {
            PoseBlend.PoseBlendWeightPoint weightPoint = poseBlend.GetBlendWeightPointForPose(blendTargetPose);
            spawnedPoints[weightPoint].UpdateImageWeight(poseWeights[weightPoint.targetPose]);
        }
    }

    /// <summary>
    /// Registers each existing marker and sets the flag so that markers spawned later register too.
    /// </summary>
    public void RegisterAllPoseTargetViews()
    {
        foreach (PoseBlend.PoseBlendWeightPoint weightPoint in spawnedPoints.Keys)
        {
            spawnedPoints[weightPoint].RegisterSelectableView();
        }

        shouldRegister = true;
    }
    /// <summary>
    /// Reverse of RegisterAllPoseTargetViews; it also clears the flag for markers spawned later.
    /// </summary>
    public void DeregisterAllPoseTargetViews()
    {
        foreach (PoseBlend.PoseBlendWeightPoint weightPoint in spawnedPoints.Keys)
        {
            spawnedPoints[weightPoint].DeregisterSelectableView();
        }

        shouldRegister = false;
    }

    public void ClearBlendSelection()
    {
        StudioSelectionManager.Instance.BlendTargetSelectionSet.ClearSelection();
    }

    /// <summary>
    /// Toggles whether the listed graphics receive UI raycasts, and so whether they can be clicked.
    /// </summary>
    public void MakeClearClickable(bool clickable)
    {
        foreach(Graphic graphic in clearClickables)
        {
            graphic.raycastTarget = clickable;
        }
    }

    /// <summary>
    /// Blocks input on both controls; JogToTarget pairs this with UnlockInteractivity when a curved
    /// jog completes.
    /// </summary>
    public void LockInteractivity()
    {
        oneDSlider.interactable = false;
        twoDDragger.LockInteractivity();
    }

    public void UnlockInteractivity()
    {
        oneDSlider.interactable = true;
        twoDDragger.UnlockInteractivity();
    }
}
