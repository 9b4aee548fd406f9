/*
 * Keeps one cloned HardwareMenuDriverCell for each controller returned by
 * SerialCommsManager.GetAllControllers, rebuilding on Configure and on controller created and
 * destroyed events. Cells whose controllers are gone are destroyed, and new controllers get a
 * clone of the hidden template. A new cell is marked selected when it matches the last sent
 * selection event, or the default controller if no selection event has been sent.
 */
#region Usings

using BotTangoSerial;
using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

#endregion // Usings

public class HardwareMenuDriversList : MonoBehaviour, IEventResponder
{
    #region Events

    [SerializeField] private HardwareMenuDriverCell controllerCellTemplate;

    #endregion // Events

    #region Member Variables

    /// <summary>
    /// Holds exactly the controllers that currently have a cell.
    /// </summary>
    private Dictionary<SerialController, HardwareMenuDriverCell> controllersToCells = new Dictionary<SerialController, HardwareMenuDriverCell>();

    #endregion // Member Variables

    #region Public Methods

    public void Configure()
    {
        UpdateDriverList();
    }

    #endregion // Public Methods

    #region Event Handling

    private void Awake()
    {
        // The template is only a clone source and stays hidden.
        controllerCellTemplate.gameObject.SetActive(false);

        EventsManager.Instance.RegisterResponder(this);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null) { EventsManager.Instance.RegisterResponder(this, false); }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ControllerCreated ||
            baseEvent is UIEvent_ControllerDestroyed)
        {
            UpdateDriverList();
        }
    }

    #endregion // Event Handling

    #region Private Methods

    private void UpdateDriverList()
    {
        // The template is activated for cloning because Instantiate copies its active state, and
        // it is hidden again at the end.
        controllerCellTemplate.gameObject.SetActive(true);
        List<SerialController> toRemove = new List<SerialController>();

        // Stale keys are collected first because removing from a Dictionary while enumerating its
        // Keys throws.
        foreach (SerialController controller in controllersToCells.Keys)
        {
            if (!SerialCommsManager.Instance.GetAllControllers().Contains(controller))
            {
                toRemove.Add(controller);
            }
        }

        foreach (SerialController controller in toRemove)
        {
            Destroy(controllersToCells[controller].gameObject);
            controllersToCells.Remove(controller);
        }

        UIEvent_ControllerSelected lastSelectedEvent = EventsManager.Instance.GetLastSentEvent<UIEvent_ControllerSelected>();

        foreach (SerialController controller in SerialCommsManager.Instance.GetAllControllers())
        {
            if (!controllersToCells.ContainsKey(controller))
            {
                HardwareMenuDriverCell newCell = Instantiate(controllerCellTemplate, controllerCellTemplate.transform.parent, true);
                newCell.Configure(controller);
                controllersToCells.Add(controller, newCell);

                // Only newly created cells are checked, so existing cells keep their selection
                // state.
                if (lastSelectedEvent != null)
                {
                    if (lastSelectedEvent.controller == controller)
                    {
                        newCell.SetSelected(true);
                    }
                }
                else if (controller == SerialCommsManager.Instance.GetDefaultController())
                {
                    newCell.SetSelected(true);
                }
            }
        }

        controllerCellTemplate.gameObject.SetActive(false);
    }

    #endregion // Private Methods
}
