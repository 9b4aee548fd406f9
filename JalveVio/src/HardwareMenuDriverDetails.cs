/*
 * Shows and edits the settings of one serial driver, all stored in that controller's
 * SerialControllerMetaData entry from SerialCommsManager. Configure binds the name, baud rate and
 * query inputs, the toggles, the connection-type dropdown and the status text to that entry. Edits
 * write straight into the metadata and register undo command states, and undo-stack events re-sync
 * the widgets after apply or revert. When a different controller is selected, the inputs are
 * paused, shouldRefresh is set and refreshAnimation plays; its "refresh" animation event then runs
 * Configure and unpauses the inputs. A manual port pick broadcasts a port-indication event whose
 * callback stores the clicked port as the exact path.
 */
#region Usings

using BotTangoSerial;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.CoreAnimation;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

#endregion // Usings

public class HardwareMenuDriverDetails : MonoBehaviour, IEventResponder, IAnimationEventResponder_Event
{
    #region Events

    [SerializeField] private StudioStringInputField nameInputField;
    [SerializeField] private JalveVioToggle liveToggle;
    [SerializeField] private TMPro.TextMeshProUGUI liveStatusText;
    [SerializeField] private JalveVioToggle driverLiveOnLaunchToggle;
    [SerializeField] private StudioIntInputField baudRateInputField;
    [SerializeField] private TMPro.TextMeshProUGUI versionText;
    [SerializeField] private TMPro.TMP_Dropdown connectionTypeDropdown;
    [SerializeField] private GameObject manualConnectParent;
    [SerializeField] private GameObject searchConnectParent;
    [SerializeField] private TMPro.TextMeshProUGUI searchDescriptionText;
    [SerializeField] private StudioStringInputField queryInput;
    [SerializeField] private TMPro.TextMeshProUGUI selectPortButtonText;
    [SerializeField] private TMPro.TextMeshProUGUI lastPortText;
    [SerializeField] private ControllerStatusIndicator statusIndicator;
    [SerializeField] private TMPro.TextMeshProUGUI statusText;
    [SerializeField] private Animation refreshAnimation;

    #endregion // Events

    #region Member Variables

    /// <summary>
    /// Tells the "refresh" animation event to rebuild the panel. OnDisable and controller selection
    /// set it, and OnEnable and OnAnimationEvent clear it.
    /// </summary>
    private bool shouldRefresh;

    /// <summary>
    /// Replaced together with selectedMetaData, which is always the controllerMetaData entry looked
    /// up for this controller.
    /// </summary>
    private BotTangoSerial.SerialController selectedController;
    private SerialControllerMetaData selectedMetaData;
    /// <summary>
    /// True while a port pick started by HandleManualSelect is open, so the next button press
    /// cancels that pick instead of starting another.
    /// </summary>
    private bool indicationInProgress;

    #endregion // Member Variables

    #region Public Methods

    /// <summary>
    /// Throws if selectedController has no controllerMetaData entry, which is why OnEnable skips it
    /// until a controller is set.
    /// </summary>
    public void Configure(BotTangoSerial.SerialController selectedController)
    {
        this.selectedController = selectedController;
        selectedMetaData = SerialCommsManager.Instance.controllerMetaData[selectedController];

        nameInputField.Clear();
        // The getter and setter read the selectedMetaData field each time they run. getStateToUndo
        // captures the selectedController parameter, which shadows the field, so undo states name
        // the controller passed to this call.
        nameInputField.Configure(
            getString: () => selectedMetaData.Name,
            setPreviewString: x => selectedMetaData.Name = x,
            getStateToUndo: () => new SerialControllerNameChangedCommandState(selectedController),
            applyUndoValueToInputOrEvent: (x, s) => (x as SerialControllerNameChangedCommandState).newName = s
            );
        // The rename event goes out only when focus ends, so listeners such as port cells get the
        // final name rather than each preview written by the setter.
        nameInputField.OnFocusEnd += () => EventsManager.Instance.SendEvent(new UIEvent_ControllerNameChanged(selectedController, selectedMetaData.Name));

        // "Live" is the inverse of Disabled, and the label uses the same test.
        liveToggle.SetState(!selectedMetaData.Disabled, false);
        liveStatusText.text = !selectedMetaData.Disabled ? "ON" : "OFF";

        driverLiveOnLaunchToggle.SetState(selectedMetaData.LiveOnLaunch, false);

        baudRateInputField.Clear();
        baudRateInputField.Configure(
            getInt: () => selectedMetaData.BaudRate,
            setPreviewInt: x => selectedMetaData.BaudRate = x,
            getStateToUndo: () => new ControllerBaudRateChangedComandState(selectedController),
            applyUndoValueToInputOrEvent: (x, i) => (x as ControllerBaudRateChangedComandState).newRate = i
            );
        // By the time focus ends, the preview setter has already written BaudRate, and ending the
        // edit then calls StopController on this driver.
        baudRateInputField.OnFocusEnd += () => SerialCommsManager.Instance.StopController(selectedController);

        versionText.text = SerialCommsManager.DRIVER_VERSION;

        // Index 1 means exact path (manual pick) and 0 means search by query.
        // SetValueWithoutNotify keeps HandleConnectionTypeDropdownChanged from firing during
        // setup.
        connectionTypeDropdown.SetValueWithoutNotify(selectedMetaData.UseExactPath ? 1 : 0);
        manualConnectParent.SetActive(selectedMetaData.UseExactPath);
        searchConnectParent.SetActive(!selectedMetaData.UseExactPath);

        queryInput.Clear();
        queryInput.Configure(
            getString: () => selectedMetaData.SearchQuery,
            setPreviewString: x => {
                // The metadata stays flagged Paused while the query is being typed. The OnFocusEnd
                // handler clears the flag and stops the controller.
                selectedMetaData.Paused = true;
                // The description is rebuilt only when the text really changes: typing "COM" then
                // "COM3" rewrites it twice, while a repeated "COM3" preview leaves it alone.
                if (selectedMetaData.SearchQuery != x)
                {
                    selectedMetaData.SearchQuery = x;
                    searchDescriptionText.text = "While live but disconnected, this driver will search for a port to connect to that <u><b><i>contains</b></i></U> the text '" + x + "' in its name.";
                }
            },
            getStateToUndo: () => new ControllerSearchQueryChangedCommandState(selectedController),
            applyUndoValueToInputOrEvent: (x, s) => (x as ControllerSearchQueryChangedCommandState).newQuery = s
            );
        queryInput.OnFocusEnd += () => { selectedMetaData.Paused = false; SerialCommsManager.Instance.StopController(selectedController); };

        lastPortText.text = selectedMetaData.LastSuccessfulPort;

        statusIndicator.Configure(selectedController);
        UpdateStatusText();
    }

    #endregion // Public Methods

    #region Event Handling

    /// <summary>
    /// The registration lasts until OnDestroy, not only while the panel is enabled.
    /// </summary>
    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);

    }

    /// <summary>
    /// OnEnable either rebuilds at once through Configure or, if no controller is set yet, just
    /// clears this flag again.
    /// </summary>
    private void OnDisable()
    {
        shouldRefresh = true;
    }

    private void OnEnable()
    {
        // On the first enable selectedController may not be set yet, and Configure indexes
        // controllerMetaData with it, so it waits for a selection in that case.
        if (selectedController != null)
        {
            Configure(selectedController);
        }
        shouldRefresh = false;
    }

    private void OnDestroy()
    {
        // Unregistering is skipped when EventsManager.Instance is already null.
        if (EventsManager.Instance != null) { EventsManager.Instance.RegisterResponder(this, false); }
    }

    /// <summary>
    /// The label is read back from Disabled after SetControllerLive rather than taken from isOn, so
    /// it matches whatever the manager stored.
    /// </summary>
    public void HandleLiveToggle(bool isOn)
    {
        SerialCommsManager.Instance.SetControllerLive(selectedController, isOn);
        liveStatusText.text = !selectedMetaData.Disabled ? "ON" : "OFF";
    }

    public void HandleDriverLiveOnLaunch(bool value)
    {
        // The state is built before LiveOnLaunch is overwritten, so its constructor sees the prior
        // value; newValue is filled in after the change.
        ControllerLiveOnLaunchChangedCommandState newState = new ControllerLiveOnLaunchChangedCommandState(selectedController);
        selectedMetaData.LiveOnLaunch = value;
        newState.newValue = value;
        StudioUndo.Instance.RegisterCommandState(newState);
    }

    public void HandleConnectionTypeDropdownChanged(int dropdownValue)
    {
        // Choosing the mode that is already active does nothing: picking 1 while UseExactPath is
        // true records no undo entry and does not restart the controller.
        if ((dropdownValue == 1 && selectedMetaData.UseExactPath) || (dropdownValue == 0 && !selectedMetaData.UseExactPath))
        {
            return;
        }

        // Built before UseExactPath changes, so its constructor sees the previous mode.
        ControllerSearchTypeChangedCommandState newState = new ControllerSearchTypeChangedCommandState(selectedController);

        selectedMetaData.UseExactPath = dropdownValue == 1;
        if (dropdownValue == 0)
        {
            // Going back to search mode drops the stored exact path.
            selectedMetaData.SearchExactPath = string.Empty;
        }

        // The controller is stopped, the visible sub-panel is swapped, and only then is a reopen
        // attempted under the new mode, so the status text reflects that attempt.
        SerialCommsManager.Instance.StopController(selectedController);

        manualConnectParent.SetActive(selectedMetaData.UseExactPath);
        searchConnectParent.SetActive(!selectedMetaData.UseExactPath);

        SerialCommsManager.Instance.AttemptOpenSerialController(selectedController);

        UpdateStatusText();

        newState.newUseExact = dropdownValue == 1;
        StudioUndo.Instance.RegisterCommandState(newState);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        // Each as-cast yields null for other event types, so at most one branch below runs.
        UIEvent_ControllerStatusChanged statusEvent = baseEvent as UIEvent_ControllerStatusChanged;
        UIEvent_ControllerSelected newSelectedEvent = baseEvent as UIEvent_ControllerSelected;
        UIEvent_UndoStackChanged undoStackEvent;

        if (statusEvent != null)
        {
            // Status events for other controllers are ignored. For this one, the status text, last
            // port and live toggle are re-read from the metadata.
            if (statusEvent.serialController == selectedController)
            {
                UpdateStatusText();
                lastPortText.text = selectedMetaData.LastSuccessfulPort;
                liveToggle.SetState(!selectedMetaData.Disabled, true);
            }
        }
        else if (newSelectedEvent != null)
        {
            // Reselecting the current controller is a no-op.
            if (selectedController != newSelectedEvent.controller)
            {
                // Releases the Paused flag that a query preview may have left on the previous
                // controller if focus never ended.
                if (selectedMetaData != null) { selectedMetaData.Paused = false; }
                selectedController = newSelectedEvent.controller;
                // The metadata switches at once, but the widgets are only rebound when the refresh
                // clip fires its "refresh" event. Until then the inputs stay paused.
                selectedMetaData = SerialCommsManager.Instance.controllerMetaData[selectedController];
                nameInputField.paused = true;
                baudRateInputField.paused = true;
                queryInput.paused = true;
                shouldRefresh = true;
                refreshAnimation.Play();
            }
        }
        else if ((undoStackEvent = baseEvent as UIEvent_UndoStackChanged) != null)
        {
            if (undoStackEvent.commandState is ControllerLiveOnLaunchChangedCommandState)
            {
                // Register changes are skipped because the handler that registered them has
                // already set the widget. Only apply and revert re-read the metadata.
                if (undoStackEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
                {
                    driverLiveOnLaunchToggle.SetState(selectedMetaData.LiveOnLaunch, true);
                }
            }
            else if (undoStackEvent.commandState is ControllerSearchQueryChangedCommandState)
            {
                if (undoStackEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
                {
                    searchDescriptionText.text = "While live but disconnected, this driver will search for a port to connect to that <u><b><i>contains</b></i></U> the text '" + selectedMetaData.SearchQuery + "' in its name.";
                }
            }
            else if (undoStackEvent.commandState is ControllerSearchTypeChangedCommandState)
            {
                if (undoStackEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
                {
                    manualConnectParent.SetActive(selectedMetaData.UseExactPath);
                    searchConnectParent.SetActive(!selectedMetaData.UseExactPath);
                    connectionTypeDropdown.SetValueWithoutNotify(selectedMetaData.UseExactPath ? 1 : 0);
                }
            }
            else if (undoStackEvent.commandState is ControllerCreatedCommandState)
            {
                // Applying a creation selects the created controller and reverting it selects the
                // default; deletion below does the reverse.
                if (undoStackEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected((undoStackEvent.commandState as ControllerCreatedCommandState).controller));
                }
                else if (undoStackEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(SerialCommsManager.Instance.GetDefaultController()));
                }
            }
            else if (undoStackEvent.commandState is ControllerDeletedCommandState)
            {
                if (undoStackEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(SerialCommsManager.Instance.GetDefaultController()));
                }
                else if (undoStackEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected((undoStackEvent.commandState as ControllerDeletedCommandState).controller));
                }
            }
        }
    }

    /// <summary>
    /// Maps the metadata Status to a message. A status with no case here leaves the previous text
    /// in place.
    /// </summary>
    private void UpdateStatusText()
    {
        switch (selectedMetaData.Status)
        {
            case SerialControllerStatus.NoPort:
                // NoPort names the exact path in manual mode and the query in search mode.
                if (selectedMetaData.UseExactPath)
                {
                    statusText.text = "      Could not find a port with the path: " + selectedMetaData.SearchExactPath + ".";
                }
                else
                {
                    statusText.text = "      No available ports contain the query: " + selectedMetaData.SearchQuery + ".";
                }

                break;

            case SerialControllerStatus.MasterNotLive:
                statusText.text = "      Master is not live. All drivers are disabled until master is turned back on.";
                break;

            case SerialControllerStatus.ControllerNotLive:
                statusText.text = "      Not Live. Toggle the \"Driver Live\" option to enable this driver.";
                break;

            case SerialControllerStatus.BadExactPort:
                statusText.text = "      Select a port to connect to.";
                break;

            case SerialControllerStatus.CollidedController:
                statusText.text = "      This driver attempted to connect to a port already in use by another driver.";
                break;

            case SerialControllerStatus.CollidedQuery:
                statusText.text = "      This driver's search query would result in multiple drivers attempting to connect to the same port. Please make your port name query more specific.";
                break;

            case SerialControllerStatus.EmptyQuery:
                statusText.text = "      Input a query to serach for a matching port.";
                break;

            case SerialControllerStatus.MultipleQueryHits:
                // Shows the exact path or the query, depending on UseExactPath.
                statusText.text = "      There are multiple possible ports for the query: " + (selectedMetaData.UseExactPath ? selectedMetaData.SearchExactPath : selectedMetaData.SearchQuery) + ". Please create a more specific query.";
                break;

            case SerialControllerStatus.WaitingForHandshake:
                statusText.text = "      Port " + selectedMetaData.LastOpenedPort + " was opened, waiting to recieve handshake back from driver...";
                break;

            case SerialControllerStatus.NotAcceptingCommands:
                statusText.text = "      This driver is set to playback baked animations in code, and will ignore ALL incoming commands from Bottango. You can still watch the log, but you cannot send any commands to the driver such as register an effector, play an animation, or stop.";
                break;

            case SerialControllerStatus.Resetting:
                statusText.text = "      The device reset. Attempting to re-open communication.";
                break;

            case SerialControllerStatus.HandshakeTimedOut:
                statusText.text = "      Port " + selectedMetaData.LastOpenedPort + " was opened, but did not recieve handshake from driver. This is most likely due to Bottango driver code not running on the selected port, though it may be due to a baud rate mismatch.";
                break;

            case SerialControllerStatus.BadVersion:
                statusText.text = "      Port " + selectedMetaData.LastOpenedPort + " was opened, and handshake attempted, but driver has the wrong version. Version required: 0.4.0a. Version recieved: " + selectedMetaData.DriverVersion + ". Have you uploaded the lastest version of the driver software to your hardware driver?";
                break;

            case SerialControllerStatus.Connected:
                statusText.text = "      Success! Port " + selectedMetaData.LastSuccessfulPort + " was opened, and handshake established with driver version " +  selectedMetaData.DriverVersion + ".";
                break;

            case SerialControllerStatus.CantOpenPort:
                statusText.text = "      Unable to open port " + selectedMetaData.LastOpenedPort + ": " + selectedMetaData.errorString + ".";
                break;

            case SerialControllerStatus.PortIsBusy:
                statusText.text = "      Unable to open port " + selectedMetaData.LastOpenedPort + ": the port is busy. Make sure you don't have any other instances of Bottango open, or other serial applications like a serial monitor. You can also try unplugging and replugging in your device.";
                break;

            case SerialControllerStatus.CommandUndelivered:
                statusText.text = "      Set not live due to unable to deliver command, with error: " + selectedMetaData.errorString + ".";
                break;

            case SerialControllerStatus.PortStillClosing:
                statusText.text = "      waiting on port to close: " + selectedMetaData.LastOpenedPort;
                break;

            case SerialControllerStatus.MiscError:
                statusText.text = "      Set not live due to error: " + selectedMetaData.errorString + ".";
                break;
        }
    }

    /// <summary>
    /// Toggles between starting and cancelling a port pick. Starting clears the exact path, stops
    /// the controller, relabels the button "Cancel" and broadcasts the callback that port cells
    /// invoke with their port name when clicked.
    /// </summary>
    public void HandleManualSelect()
    {
        if (!indicationInProgress)
        {
            selectedMetaData.SearchExactPath = string.Empty;
            SerialCommsManager.Instance.StopController(selectedController);
            selectPortButtonText.text = "Cancel";
            EventsManager.Instance.SendEvent(new UIEvent_PortIndicationBegun((portName)=> {
                // The callback ends the indication for every cell, stores the clicked port as
                // SearchExactPath and resets the button and flag.
                EventsManager.Instance.SendEvent(new UIEvent_PortIndicationEnd());
                this.selectedMetaData.SearchExactPath = portName; 
                selectPortButtonText.text = "Select Port";
                this.indicationInProgress = false;
            }));
            indicationInProgress = true;
        }
        else
        {
            // Cancelling ends the indication without storing a path, so SearchExactPath stays
            // empty after the clear made when the pick began.
            EventsManager.Instance.SendEvent(new UIEvent_PortIndicationEnd());
            selectPortButtonText.text = "Select Port";
            indicationInProgress = false;
        }
    }

    public void OnAnimationEvent(Animation animation, string clip, string animationEvent)
    {
        if (animationEvent == "refresh")
        {
            // The clip may fire "refresh" when nothing has changed; without shouldRefresh that
            // event does nothing.
            if (shouldRefresh)
            {
                Configure(selectedController);
                // The inputs are unpaused only after Configure has rebound them to the new
                // metadata.
                nameInputField.paused = false;
                baudRateInputField.paused = false;
                queryInput.paused = false;
                shouldRefresh = false;
            }
        }
    }

    public void HandleDelete()
    {
        // With a single driver left, the else branch shows an informational modal instead.
        if (SerialCommsManager.Instance.GetAllControllers().Count > 1)
        {
            GenericModalData data = new GenericModalData("Delete Driver?", "Are you sure you want to delete this driver? All associated motors will be assigned to the default driver.", delegate {
                // The position and metadata are captured before DeleteController so the undo state
                // can restore the controller at its old index along with the returned effectors.
                BotTangoSerial.SerialController deleteController = selectedController;
                int deleteIndex = SerialCommsManager.Instance.GetAllControllers().IndexOf(deleteController);
                SerialControllerMetaData savedMetaData = SerialCommsManager.Instance.controllerMetaData[deleteController];

                List<IHardwareEffector> deletedEffectors = SerialCommsManager.Instance.DeleteController(deleteController);

                // Selection moves to the default controller before the undo state is registered.
                EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(SerialCommsManager.Instance.GetDefaultController()));

                StudioUndo.Instance.RegisterCommandState(new ControllerDeletedCommandState(deleteController, deleteIndex, savedMetaData, deletedEffectors));
            });
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));
        }
        else
        {
            GenericModalData data = new GenericModalData();
            data.titleText = "Only Driver";
            data.bodyText = "This driver cannot be deleted because you must always have at least one driver.";
            data.buttonType = GenericModalData.ButtonType.OneButton;
            data.showClose = true;
            data.buttonOneText = "OK";
            EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));
        }
    }

    #endregion // Event Handling
}
