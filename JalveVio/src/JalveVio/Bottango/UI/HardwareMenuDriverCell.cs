/*
 * Shows one serial controller as a selectable row in the hardware driver list. The row keeps its
 * name label, status indicator and selected highlight in step with events from the global bus.
 * These come from rename events, controller-selection events, and undo or redo of rename commands.
 * Clicking the row sends a selection event only when this controller is not already the selected
 * one.
 */
using BotTangoSerial;
using TMPro;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class HardwareMenuDriverCell : MonoBehaviour, IEventResponder
    {
        public TransitionableObject selectedTransition;
        public TextMeshProUGUI controllerName;
        public ControllerStatusIndicator controllerStatusIndicator;

        /// <summary>
        /// Mirrors the highlight state so transitions run only when the state actually changes.
        /// </summary>
        bool selected = false;

        SerialController serialController;

        private void Awake()
        {
            EventsManager.Instance.RegisterResponder(this);
        }

        private void OnEnable()
        {
            // Status events are only handled while registered, so the indicator re-reads the
            // stored status whenever the row becomes visible.
            controllerStatusIndicator.Refresh();
        }

        private void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public void Configure(SerialController controller)
        {
            serialController = controller;
            controllerName.text = SerialCommsManager.Instance.controllerMetaData[serialController].Name;
            controllerStatusIndicator.Configure(controller);
            // A reconfigured row always starts unselected, whatever it showed before.
            selectedTransition.TransitionTo("unselected", false);
            selected = false;
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            {
                var evt = baseEvent as UIEvent_ControllerNameChanged;
                if (evt != null)
                {
                    if (evt.controller == serialController)
                    {
                        controllerName.text = evt.Name;
                    }
                    return;
                }
            }
            {
                var evt = baseEvent as UIEvent_ControllerSelected;
                if (evt != null)
                {
                    if (evt.controller == serialController)
                    {
                        // A repeated selection of this controller does not replay the transition.
                        if (!selected)
                        {
                            SetSelected(true);
                        }
                        return;
                    }
                    // Any other controller's selection deselects this row, so at most one row
                    // stays highlighted.
                    if (selected)
                    {
                        SetSelected(false);
                    }
                    return;
                }
            }
            {
                var evt = baseEvent as UIEvent_UndoStackChanged;
                if (evt != null)
                {
                    // Undo or redo of a rename bypasses the rename event, so the label is updated
                    // here from the command's stored names.
                    if (evt.commandState is SerialControllerNameChangedCommandState &&
                        (evt.commandState as SerialControllerNameChangedCommandState).controller == serialController)
                    {

                        if (evt.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply)
                        {
                            // Apply shows the new name and Revert the old one; for example,
                            // undoing a rename from "Arm" to "Neck" shows "Arm" again.
                            controllerName.text = (evt.commandState as SerialControllerNameChangedCommandState).newName;
                        }
                        else if (evt.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                        {
                            controllerName.text = (evt.commandState as SerialControllerNameChangedCommandState).oldName;
                        }
                    }
                }
            }
        }

        public void HandleClick()
        {
            // The last sent selection event is the current selection; it is compared so clicking
            // the selected row sends nothing.
            UIEvent_ControllerSelected lastSentEvent = EventsManager.Instance.GetLastSentEvent<UIEvent_ControllerSelected>();
            if (lastSentEvent != null)
            {
                if (lastSentEvent.controller != serialController)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(serialController));
                }
            }
            else
            {
                // With no selection event yet, the default controller counts as selected, so
                // clicking its row sends nothing.
                if (serialController != SerialCommsManager.Instance.GetDefaultController())
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(serialController));
                }
            }
        }

        /// <summary>
        /// Shared by the event handler, which first checks the current state; direct callers always
        /// replay the transition.
        /// </summary>
        public void SetSelected(bool shouldBeSelected)
        {
            if (shouldBeSelected)
            {
                selectedTransition.TransitionTo("selected");
                selected = true;
            }
            else
            {
                selectedTransition.TransitionTo("unselected");
                selected = false;
            }
        }
    }
}
