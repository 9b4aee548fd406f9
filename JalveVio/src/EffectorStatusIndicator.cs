/*
 * Maps an effector's status to a red, yellow or green light and keeps one indicator in step with
 * the effector it was given. Configure binds the effector and sets the colour without animation.
 * After that, controller, effector-live, motor-sync and master-live events each recompute the
 * colour through GetColorForStatus and apply it with the animated UpdateStatus.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;


public static class EffectorStatusColors {
    /// <summary>
    /// Each not-live status gives Red, desynced gives Yellow and synced gives Green; any other
    /// value falls through to the Red at the end.
    /// </summary>
    public static StatusIndicatiorColor GetColorForStatus(EffectorStatus status) {
        switch (status) {
            case EffectorStatus.MasterNotLive:
            case EffectorStatus.DriverNotLive:
            case EffectorStatus.EffectorNotLive:
                return StatusIndicatiorColor.Red;
            case EffectorStatus.LiveAndDesynced:
                return StatusIndicatiorColor.Yellow;
            case EffectorStatus.LiveAndSynced:
                return StatusIndicatiorColor.Green;
        }
        return StatusIndicatiorColor.Red;
    }
}

public class EffectorStatusIndicator : StatusIndicator, IEventResponder {


    IHardwareEffector associatedEffector;

    void Awake() {
        EventsManager.Instance.RegisterResponder(this);
    }

    void OnDestroy() {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    #region Event Response
    public void HandleEvent(BaseEvent baseEvent) {
        // Events that arrive before Configure are ignored, since there is no effector to compare
        // against.
        if (associatedEffector == null)
            return;

        if (baseEvent is UIEvent_ControllerStatusChanged controllerStatus) {
            // Controller events carry a serial controller, so this effector's own controller is
            // looked up to decide whether the change concerns it.
            if (controllerStatus.serialController == SerialCommsManager.Instance.GetControllerForHardwareEffector(associatedEffector)) {
                UpdateEffectorStatus();
            }
        }
        else if (baseEvent is UIEvent_EffectorLiveChanged configureStateChange) {
            if (configureStateChange.effector == associatedEffector) {
                UpdateEffectorStatus();
            }
        }
        else if (baseEvent is UIEVent_MotorSynchronizationChanged editChange) {
            if (editChange.motor == associatedEffector) {
                UpdateEffectorStatus();
            }
        }
        else if (baseEvent is UIEvent_MasterLiveStateChanged) {
            // Master live state can change every effector's status, so this updates without a
            // match check.
            UpdateEffectorStatus();
        }
    }
    #endregion

    public void Configure(IHardwareEffector effector) {
        associatedEffector = effector;
        UpdateStatusNonAnimated(EffectorStatusColors.GetColorForStatus(associatedEffector.GetEffectorStatus()));
    }

    public void UpdateEffectorStatus() {
        if (associatedEffector == null)
            return;

        UpdateStatus(EffectorStatusColors.GetColorForStatus(associatedEffector.GetEffectorStatus()));
    }

    public override void Refresh() {
        UpdateEffectorStatus();
    }

}
