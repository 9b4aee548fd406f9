/*
 * Shows one serial port, the driver using it, and acts as a clickable target during a manual port
 * pick. Configure looks up the controller for the port name. After that, status events attach a
 * controller whose LastOpenedPort equals portName while it is started, and detach the associated
 * one once it stops; name events relabel it. UIEvent_PortIndicationBegun stores a callback and
 * starts the indication transition, and HandleClick passes portName to that callback.
 * UIEvent_PortIndicationEnd clears the callback and picks the closing transition by whether this
 * cell was clicked.
 */
#region Usings

using BotTangoSerial;
using System;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;

#endregion // Usings

public class HardwareMenuPortCell : MonoBehaviour, IEventResponder
{
    #region Events

    [SerializeField] private string portName;
    [SerializeField] private TMPro.TextMeshProUGUI portNameText;
    [SerializeField] private GameObject connectedDriverParent;
    [SerializeField] private TMPro.TextMeshProUGUI connectedDriverText;
    [SerializeField] private ControllerStatusIndicator statusIndicator;
    [SerializeField] private TransitionableObject indcationAnimation;

    #endregion // Events

    #region Member Variables

    /// <summary>
    /// Set only between the begin and end of a port pick; while null, clicks do nothing.
    /// </summary>
    private Action<string> onIndication; 
    /// <summary>
    /// Marks this cell as the one clicked in the current pick, so the end event plays
    /// SetAsIndicated here and ReturnFromIndication elsewhere.
    /// </summary>
    private bool clicked;
    private SerialController associatedController;

    #endregion // Member Variables

    #region Event Handling

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);

    }

    private void OnEnable()
    {
        statusIndicator.Refresh();
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null) { EventsManager.Instance.RegisterResponder(this, false); }
    }

    #endregion // Event Handling

    #region Public Methods

    public void Configure(string portName)
    {
        this.portName = portName;
        portNameText.text = portName;
        associatedController = SerialCommsManager.Instance.GetControllerForPortName(portName);
        if (associatedController != null)
        {
            connectedDriverParent.gameObject.SetActive(true);
            connectedDriverText.text = SerialCommsManager.Instance.controllerMetaData[associatedController].Name;
            statusIndicator.Configure(associatedController);
        }
        else
        {
            connectedDriverParent.gameObject.SetActive(false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        UIEvent_ControllerStatusChanged controllerStatusEvent = baseEvent as UIEvent_ControllerStatusChanged;
        UIEvent_ControllerNameChanged nameEvent;
        UIEvent_PortIndicationBegun beginIndicationEvent;
        if (controllerStatusEvent != null)
        {
            // A controller attaches when its last opened port is this one and it is started. The
            // name is written only when the driver row was hidden, and after that name events keep
            // it current.
            if (SerialCommsManager.Instance.controllerMetaData[controllerStatusEvent.serialController].LastOpenedPort == portName
                && controllerStatusEvent.serialController.IsStarted)
            {
                if (!connectedDriverParent.gameObject.activeSelf)
                {
                    connectedDriverParent.gameObject.SetActive(true);
                    connectedDriverText.text = SerialCommsManager.Instance.controllerMetaData[controllerStatusEvent.serialController].Name;
                }
                statusIndicator.Configure(controllerStatusEvent.serialController);
                associatedController = controllerStatusEvent.serialController;
            }
            else if(associatedController != null 
                    && associatedController == controllerStatusEvent.serialController 
                    && !associatedController.IsStarted)
            {
                associatedController = null;
                connectedDriverParent.gameObject.SetActive(false);
            }
        }
        else if ((nameEvent = baseEvent as UIEvent_ControllerNameChanged) != null)
        {
            if (nameEvent.controller == associatedController)
            {
                connectedDriverText.text = nameEvent.Name;
            }
        }
        else if ((beginIndicationEvent = baseEvent as UIEvent_PortIndicationBegun) != null)
        {
            ShowIndication(beginIndicationEvent.onIndication);
        }
        else if (baseEvent is UIEvent_PortIndicationEnd)
        {
            // In a pick started by the details panel, a click sets clicked and runs the callback,
            // which sends this end event. clicked is therefore still true here for the chosen cell
            // only.
            indcationAnimation.IgnoreNextSetInactive();
            indcationAnimation.Hide();
            onIndication = null;
            if (clicked)
            {
                indcationAnimation.TransitionTo(nameof(TransitionID_SerialPortCell.SetAsIndicated));
                clicked = false;
            }
            else
            {
                indcationAnimation.TransitionTo(nameof(TransitionID_SerialPortCell.ReturnFromIndication));
            }
        }
    }

    /// <summary>
    /// The callback gets this cell's serialized or configured portName.
    /// </summary>
    public void HandleClick()
    {
        if(onIndication != null)
        {
            clicked = true;
            onIndication(portName);
        }
    }

    public void ShowIndication(Action<string> onIndicationAction)
    {
        this.onIndication = onIndicationAction;
        indcationAnimation.TransitionTo(nameof(TransitionID_SerialPortCell.BeginIndication));
    }

    #endregion // Public Methods
}
