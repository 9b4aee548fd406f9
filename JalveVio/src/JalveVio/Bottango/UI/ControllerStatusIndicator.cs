/*
 * Shows a serial controller's connection state as a red, yellow or green indicator. The indicator
 * listens on the global event bus for status changes. It reacts only to changes for the one
 * controller bound through Configure, and reads the current status from SerialCommsManager's
 * metadata when bound or refreshed. A static helper maps each SerialControllerStatus to a colour.
 */
using BotTangoSerial;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{

    public class ControllerStatusIndicator : StatusIndicator, IEventResponder
    {
        /// <summary>
        /// Stays null until Configure; until then events and Refresh are ignored.
        /// </summary>
        private SerialController associatedController;

        private void Awake()
        {
            EventsManager.Instance.RegisterResponder(this);
        }

        private void OnDestroy()
        {
            // Unregisters only while the events manager still exists, so destroying this object
            // never dereferences a missing singleton.
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            var evt = baseEvent as UIEvent_ControllerStatusChanged;
            if (evt != null)
            {
                // Every status change in the app arrives here, so the controller is compared by
                // reference to ignore other controllers.
                if (associatedController != null && evt.serialController == associatedController)
                {
                    UpdateStatus(evt.status);
                }
            }
        }

        public void Configure(SerialController controller)
        {
            associatedController = controller;
            // Sets the initial colour without animation so a freshly built indicator does not
            // visibly transition from its default.
            UpdateStatusNonAnimated(ContollerStatusIndicatorColor.GetColorForStatus(SerialCommsManager.Instance.controllerMetaData[controller].Status));
        }

        public void UpdateStatus(SerialControllerStatus controllerStatus)
        {
            base.UpdateStatus(ContollerStatusIndicatorColor.GetColorForStatus(controllerStatus));
        }

        public override void Refresh()
        {
            if (associatedController == null) return;
            // Re-reads the stored status and animates to it, catching changes that happened while
            // no event reached this indicator.
            UpdateStatus(ContollerStatusIndicatorColor.GetColorForStatus(SerialCommsManager.Instance.controllerMetaData[associatedController].Status));
        }
    }

    public static class ContollerStatusIndicatorColor
    {
        /// <summary>
        /// Errors and unlisted statuses map to red, handshake and reset states to yellow, and only
        /// Connected gives green.
        /// </summary>
        public static StatusIndicatiorColor GetColorForStatus(SerialControllerStatus status)
        {
            switch (status)
            {
                case SerialControllerStatus.BadExactPort:
                case SerialControllerStatus.EmptyQuery:
                case SerialControllerStatus.CollidedQuery:
                case SerialControllerStatus.MultipleQueryHits:
                case SerialControllerStatus.NoPort:
                case SerialControllerStatus.CantOpenPort:
                case SerialControllerStatus.PortIsBusy:
                case SerialControllerStatus.CollidedController:
                case SerialControllerStatus.PortStillClosing:
                case SerialControllerStatus.MiscError:
                    return StatusIndicatiorColor.Red;
                case SerialControllerStatus.WaitingForHandshake:
                case SerialControllerStatus.HandshakeTimedOut:
                case SerialControllerStatus.BadVersion:
                case SerialControllerStatus.NotAcceptingCommands:
                case SerialControllerStatus.Resetting:
                    return StatusIndicatiorColor.Yellow;
                case SerialControllerStatus.Connected:
                    return StatusIndicatiorColor.Green;
                default:
                    // Any status added to the enum later shows red until it is listed above.
                    return StatusIndicatiorColor.Red;
            }
        }
    }
}
