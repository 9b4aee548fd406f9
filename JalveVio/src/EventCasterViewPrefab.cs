/*
 * UI for an event caster. Configure shows one control group per caster type: a slider for curved
 * casters, a toggle for on/off casters and a button for trigger casters. Input jogs the caster's
 * driver at once. In Animate mode each jog is reported as keyframe-eligible, and while a target
 * pose is being set it is reported as pose-eligible. Outside Animate mode, releasing the slider or
 * button jogs back to the home value with a curved move. Edits are captured on press and
 * registered with undo on release, so the begin and adjust calls must come before the release
 * handlers.
 */
using RTG;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.UI;

public class EventCasterViewPrefab : MonoBehaviour, IEventResponder
{
    public Canvas canvas;
    public GraphicRaycaster raycaster;
    public TransitionableObject selectionTween;
    public TransitionableObject onOffTween;
    public TransitionableObject triggerTransition;

    public GameObject curveGroup;
    public GameObject onOffGroup;
    public GameObject triggerGroup;

    public Slider curveSlider;

    private EventCaster eventCaster;
    /// <summary>
    /// Undo snapshot of the movement keyframe at the selected frame. It is taken on a slider change
    /// in Animate mode while no snapshot is held, and registered on mouse up.
    /// </summary>
    private MovementKeyframeEditedCommandState movementKeyframeEditedCommandState;
    /// <summary>
    /// Set when a change finds no movement keyframe at the selected frame. A later change in the
    /// same drag may find one there and capture it, but release then skips registering it.
    /// </summary>
    private bool keyframeCreatedThisSlide;
    /// <summary>
    /// The pose being edited between UIEvent_BeginSetTargetPose and UIEvent_EndSetTargetPose; null
    /// at other times.
    /// </summary>
    private TargetPose targetPoseBeingSet;
    /// <summary>
    /// Undo snapshot made at slide begin while a pose is being set. It gets its new target and is
    /// registered on release.
    /// </summary>
    private TargetPoseAnimatableModifiedCommandState poseModifiedCommandState;

    public void Configure(EventCaster eventCaster)
    {
        this.eventCaster = eventCaster;
        canvas.worldCamera = CameraControl.Instance.GetCamera();

        if (eventCaster is CurvedEventCaster)
        {
            curveGroup.SetActive(true);
            onOffGroup.SetActive(false);
            triggerGroup.SetActive(false);
            // The slider starts at the caster's home movement, not at the driver's current target.
            curveSlider.value = (eventCaster as CurvedEventCaster).HomeMovement;
        }
        else if (eventCaster is OnOffEventCaster)
        {
            curveGroup.SetActive(false);
            onOffGroup.SetActive(true);
            triggerGroup.SetActive(false);

            // The toggle starts matching the driver's current on state, with false passed to Show
            // or Hide.
            if (((eventCaster as OnOffEventCaster).GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on)
            {
                onOffTween.Show(false);
            }
            else
            {
                onOffTween.IgnoreNextSetInactive();
                onOffTween.Hide(false);
            }
        }
        else if (eventCaster is TriggerEventCaster)
        {
            curveGroup.SetActive(false);
            onOffGroup.SetActive(false);
            triggerGroup.SetActive(true);
        }

        // The selection indicator starts hidden until SetSelected is called.
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide(false);

        // Registration is paired with the unregistration in OnDestroy.
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void OnDestroy()
    {
        // If the events manager no longer exists, unregistration is skipped.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void Update()
    {
        //disable clicking on the UI if we're hovering over the gizmo. 
        raycaster.enabled = !RTGizmosEngine.Get.IsAnyGizmoHovered;
    }

    public void SetSelected()
    {
        selectionTween.Show();
    }

    public void SetUnselected()
    {
        selectionTween.IgnoreNextSetInactive();
        selectionTween.Hide();
    }

    public void SetSliderMovement(float movement)
    {
        curveSlider.value = movement;
    }

    public void OnSlideBegin()
    {
        if (targetPoseBeingSet != null)
        {
            // Records the caster's current target as the old value. The last argument is true when
            // the pose has no target for this caster yet.
            poseModifiedCommandState = new TargetPoseAnimatableModifiedCommandState(
                targetPoseBeingSet,
                eventCaster,
                eventCaster.GetAnimatableDriver().GetCurrentTarget(),
                targetPoseBeingSet.GetTargetForAnimatable(eventCaster, true) == null);
        }
    }

    public void SetOnOff(bool on)
    {
        if (on)
        {
            if (!onOffTween.IsShown())
            {
                onOffTween.Show();
            }
        }
        else
        {
            if (onOffTween.IsShown())
            {
                onOffTween.IgnoreNextSetInactive();
                onOffTween.Hide();
            }
        }
    }

    public void OnSliderAdjusted(float value)
    {
        if (eventCaster.GetAnimatableDriver() == null)
        {
            return;
        }

        // The keyframe lookup runs only while no snapshot is held, so once a keyframe is captured,
        // later changes in the drag skip it.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate &&
            movementKeyframeEditedCommandState == null)
        {
            BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(eventCaster);
            if (track != null)
            {
                BotKeyframe keyframe = track.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame);
                if (keyframe is MovementKeyframe)
                {
                    movementKeyframeEditedCommandState = new MovementKeyframeEditedCommandState(keyframe as MovementKeyframe);
                }
                else
                {
                    keyframeCreatedThisSlide = true;
                }
            }
        }

        // Only a value that differs from the current movement target sends a jog, so a repeated
        // identical slider value does nothing.
        if (!Mathf.Approximately(value, (eventCaster.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement))
        {
            List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget> { new MovementDriverTarget(eventCaster.GetAnimatableDriver(), value) };
            // The jog is uncurved and instant so the driver follows the slider directly.
            Jogger.SendJog(new Jogger.JogParams(targets) { curved = false, instant = true });

            if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
            {
                EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));
            }
            else if (targetPoseBeingSet != null)
            {
                //set the target to the currentpose
                EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(targets));
            }
        }
    }

    public void OnSliderMouseUp()
    {
        // Finishes the pose undo entry with the target left by the drag, then clears it for the
        // next slide.
        if (targetPoseBeingSet != null && poseModifiedCommandState != null)
        {
            poseModifiedCommandState.newTarget = eventCaster.GetAnimatableDriver().GetCurrentTarget();
            StudioUndo.Instance.RegisterCommandState(poseModifiedCommandState);
            poseModifiedCommandState = null;
        }

        // Outside Animate mode and with no pose being set, a slider left away from home jogs back
        // to the home movement with a curved, non-instant move.
        if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Animate &&
            targetPoseBeingSet == null &&
            !Mathf.Approximately(curveSlider.value, (eventCaster as CurvedEventCaster).HomeMovement))
        {
            List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget> { new MovementDriverTarget(eventCaster.GetAnimatableDriver(), (eventCaster as CurvedEventCaster).HomeMovement) };
            Jogger.SendJog(new Jogger.JogParams(targets) { curved = true, instant = false });
        }

        // An existing keyframe that was edited is recaptured and registered, unless the drag
        // started without a keyframe there.
        if (movementKeyframeEditedCommandState != null)
        {
            if (!keyframeCreatedThisSlide)
            {
                movementKeyframeEditedCommandState.Recapture();
                StudioUndo.Instance.RegisterCommandState(movementKeyframeEditedCommandState);
            }
            movementKeyframeEditedCommandState = null;
        }

        // Reset so the next drag starts fresh.
        keyframeCreatedThisSlide = false;
    }


    public void OnButtonMouseDown()
    {
        // The keyframe state is built before the jog and recaptured after the keyframe-eligible
        // event, so it spans the toggle.
        OnOffKeyframeEditedCommandState keyframeState = null;

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(eventCaster);
            if (track != null)
            {
                BotKeyframe keyframe = track.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame);
                if (keyframe is OnOffKeyframe)
                {
                    keyframeState = new OnOffKeyframeEditedCommandState(keyframe as OnOffKeyframe);
                }
            }
        }

        // The new target is the inverse of the driver's current on state.
        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget> { new OnOffDriverTarget(eventCaster.GetAnimatableDriver(), !(eventCaster.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on) };
        Jogger.SendJog(new Jogger.JogParams(targets) { curved = false, instant = true });

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));

            if (keyframeState != null)
            {
                keyframeState.Recapture();
                StudioUndo.Instance.RegisterCommandState(keyframeState);
            }
        }
    }

    public void OnButtonMouseUp()
    {
        // Outside Animate mode, release jogs back to onAtHome with a curved move whenever the
        // current state differs from it.
        if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Animate &&
            (eventCaster.GetAnimatableDriver().GetCurrentTarget() as OnOffDriverTarget).on != (eventCaster as OnOffEventCaster).onAtHome)
        {
            List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget> { new OnOffDriverTarget(eventCaster.GetAnimatableDriver(), (eventCaster as OnOffEventCaster).onAtHome) };
            Jogger.SendJog(new Jogger.JogParams(targets) { curved = true, instant = false });
        }
    }

    public void OnTriggerButtonMouseDown()
    {
        // A trigger carries no value to toggle or restore, so it has no undo entry and no return
        // jog.
        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget> { new TriggerDriverTarget(eventCaster.GetAnimatableDriver()) };
        Jogger.SendJog(new Jogger.JogParams(targets) { curved = false, instant = true });

        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));
        }
    }

    public void HandleTriggerOccured()
    {
        triggerTransition.Show();
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // Only the begin and end target-pose events change state here; all other events are
        // ignored.
        if (baseEvent is UIEvent_BeginSetTargetPose)
        {
            UIEvent_BeginSetTargetPose eventData = baseEvent as UIEvent_BeginSetTargetPose;

            targetPoseBeingSet = eventData.targetPose;
        }
        else if (baseEvent is UIEvent_EndSetTargetPose)
        {
            targetPoseBeingSet = null;
        }
    }
}
