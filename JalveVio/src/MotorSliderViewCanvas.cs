/*
 * Drives a motor from a UI slider. Each slide sends an instant jog with the new value and
 * announces it as a pose- or keyframe-eligible jog. OnSlideBegin and OnSlideEnd bracket a slide so
 * that one undoable pose change is recorded while a target pose is being edited, with HandleSlide
 * calls in between. Show must run first, because every other method reads the stored motor.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MotorSliderViewCanvas : MonoBehaviour
{
    private Motor motor;

    [SerializeField]
    private Slider slider;
    private TargetPoseAnimatableModifiedCommandState poseModifiedCommandState;

    public void Show(Motor motor)
    {
        this.motor = motor;

        UpdateSliderPosition();
    }

    public void Hide()
    {
    }

    public void UpdateSliderPosition()
    {
        // Set without notify, so updating the slider from the motor fires no value-changed
        // callback.
        slider.SetValueWithoutNotify((motor.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement);
    }

    public void OnSlideBegin()
    {
        if (((MotorView)motor.partView).targetPoseBeingModified != null)
        {
            // Captures the pose, the motor and the starting target; the last argument is true when
            // the pose has no target for this motor yet.
            poseModifiedCommandState = new TargetPoseAnimatableModifiedCommandState(((MotorView)motor.partView).targetPoseBeingModified, motor, motor.GetAnimatableDriver().GetCurrentTarget(), ((MotorView)motor.partView).targetPoseBeingModified.GetTargetForAnimatable(motor, true) == null);
        }
    }

    public void OnSlideEnd()
    {
        if (((MotorView)motor.partView).targetPoseBeingModified != null && poseModifiedCommandState != null)
        {
            poseModifiedCommandState.newTarget = motor.GetAnimatableDriver().GetCurrentTarget();
            StudioUndo.Instance.RegisterCommandState(poseModifiedCommandState);
            poseModifiedCommandState = null;
        }
    }

    public void HandleSlide(float val)
    {
        IAnimatableDriverTarget newTarget = new MovementDriverTarget(motor.GetAnimatableDriver(), val);

        Jogger.SendJog(new Jogger.JogParams(new List<IAnimatableDriverTarget>() { newTarget }) { instant = true });

        if (((MotorView)motor.partView).targetPoseBeingModified != null)
        {
            EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(new List<IAnimatableDriverTarget>() { newTarget }));
        }
        else if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(new List<IAnimatableDriverTarget>() { newTarget }));
        }
    }
}
