/*
 * Manages every serial hardware driver connection. It creates, restores and deletes controllers
 * through a SerialCoordinator, keeps one SerialControllerMetaData entry per controller, and
 * decides when each controller may open a port. A controller is opened through
 * AttemptOpenSerialController, which runs when it is called directly, when the master live switch
 * turns on, and every searchInterval seconds from a coroutine that also checks that connected
 * ports are still present. Serial library callbacks (handshake results, errors, log lines) do not
 * change state directly; they enqueue actions that Update runs each frame. Status changes here
 * pass through UpdateStatus, and each stop is tracked until the library reports it finished, so
 * that a closing port is not reopened early.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Core.Events;
using static System.Collections.Generic.Dictionary<BotTangoSerial.SerialController, SerialControllerMetaData>;
using BotTangoSerial;
using System;
using Newtonsoft.Json;
using System.Runtime.ExceptionServices;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Acts as the callback target passed to each controller's Start, which is why it implements
/// ISerialControllerCallbacks.
/// </summary>
public class SerialCommsManager : MonoBehaviour, IEventResponder, ISerialControllerCallbacks
{
    /// <summary>
    /// Passed with every controller.Start call in AttemptOpenSerialController.
    /// </summary>
    public const string DRIVER_VERSION = "0.4.0a";

    /// <summary>
    /// Seconds between scans of the search coroutine; at 0.5, a controller that failed to open is
    /// retried twice a second while the master is live.
    /// </summary>
    [SerializeField]
    private float searchInterval = 0.5f;


    /// <summary>
    /// Master live switch. Only SetLive sends the change event; Clear and the Init methods write
    /// false directly so that the next SetLive(true) counts as a transition.
    /// </summary>
    public bool live { get; private set; }

    private SerialCoordinator serialCoordinator;

    /// <summary>
    /// Every controller in the coordinator needs an entry here, because most methods index it
    /// without checking and would throw KeyNotFoundException.
    /// </summary>
    public Dictionary<SerialController, SerialControllerMetaData> controllerMetaData { get; private set; }

    /// <summary>
    /// Handle of the running AttemptStartControllers loop, kept so Clear and SetLive(false) can
    /// stop it.
    /// </summary>
    private Coroutine searchCoroutine;

    /// <summary>
    /// Library callbacks enqueue their work here instead of touching metadata or sending events
    /// themselves; Update drains the queue, so that work runs in Update.
    /// </summary>
    private ConcurrentQueue<Action> serialTimeEvents = new ConcurrentQueue<Action>();

    /// <summary>
    /// Controllers that StopController has stopped but that OnControllerStopped has not yet
    /// confirmed.
    /// </summary>
    private List<SerialController> stoppingControllers = new List<SerialController>();

    /// <summary>
    /// Ports recorded by StopController, cleared by OnControllerStopped;
    /// AttemptOpenSerialController will not open a port listed here.
    /// </summary>
    private List<string> stoppingPorts = new List<string>();

    //Singleton Instance
    private static SerialCommsManager _instance;
    public static SerialCommsManager Instance
    {
        get
        {
            // Looked up in the scene on first access; if no instance exists it stays null and the
            // lookup is tried again on the next access.
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<SerialCommsManager>();
            }
            return _instance;
        }
    }


    /// <summary>
    /// Set by Clear so OnError ignores errors raised while controllers are torn down; InitAsNew and
    /// InitAsRestore turn it back off.
    /// </summary>
    private bool supressErrors;


    private void Awake()
    {

        // The logger hands library log lines to serialTimeEvents, so they are written from Update.
        SerialLibrary.Setup(new UnityLogger(this), SerialMode.REAL);


        if (serialCoordinator == null)
        {
            serialCoordinator = new SerialCoordinator();
        }

        Utils.Log("Comms Manager Alive");
        // Registration is what lets HandleEvent receive UIEvent_NewProjectLoaded.
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void Clear()
    {
        supressErrors = true;

        if (searchCoroutine != null)
        {
            StopCoroutine(searchCoroutine);
            searchCoroutine = null;
        }

        Utils.Log("Comms Manager Cleared");

        // StopController reads each controller's metadata, so stopping has to happen before the
        // dictionary is replaced below.
        StopAll();
        foreach (var controller in GetAllControllers())
        {
            serialCoordinator.RemoveController(controller);
        }

        controllerMetaData = new Dictionary<SerialController, SerialControllerMetaData>();
        // Written directly rather than through SetLive, so no live-state event is sent.
        live = false;
        // Replacing the queue drops any callback work still pending from the old controllers.
        serialTimeEvents = new ConcurrentQueue<Action>();
    }

    private void OnDestroy()
    {
        Utils.Log("Comms Manager Destroyed");
        StopAll();
    }

    private void StopAll()
    {
        Utils.Log("Stop all controllers");
        if (serialCoordinator != null)
        {
            foreach (var controller in serialCoordinator.GetControllers())
            {
                StopController(controller);
            }
        }
    }

    public void InitAsNew()
    {
        Utils.Log("Comms Manager initialized as new");
        supressErrors = false;

        controllerMetaData = new Dictionary<SerialController, SerialControllerMetaData>();
        // With live still false, this attempt only sets MasterNotLive; the real open happens in
        // SetLive.
        CreateController("Default Driver");
        // Forcing false makes SetLive(true) take its off-to-on branch even if the manager was
        // already live, which opens every controller and starts the search coroutine.
        live = false;
        SetLive(true);
    }

    public void InitAsRestore(List<SerialControllerMetaData> metaDatas)
    {
        // Clear turns suppression on, so suppression is switched off only after the teardown.
        Clear();
        supressErrors = false;

        Utils.Log("Comms Manager restored");
        live = false;
        foreach (var metaData in metaDatas)
        {
            // The name callback reads metaData.Name on each call, so a later rename changes the
            // name the coordinator sees; each loop iteration captures its own metaData.
            var controller = serialCoordinator.CreateController(() => { return metaData.Name; });
            controllerMetaData.Add(controller, metaData);
            // A controller saved as not live on launch comes back disabled, and
            // AttemptOpenSerialController reports ControllerNotLive for it until SetControllerLive
            // enables it.
            if (!metaData.LiveOnLaunch)
            {
                metaData.Disabled = true;
            }

            EventsManager.Instance.SendEvent(new UIEvent_ControllerCreated(controller, metaData));
            // live is false at this point, so this only sets MasterNotLive; SetLive below does the
            // actual opening.
            AttemptOpenSerialController(controller);
        }

        // Whether the restored project goes live depends on the project default, not on the saved
        // controllers.
        SetLive(ProjectDefaults.Instance.defaults.liveOnLaunch);
    }

    public SerialController CreateController(string name)
    {
        Utils.Log("Create controller with name: " + name);

        // The named constructor supplies the defaults: a "usbmodem" query at 115200 baud.
        var metaData = new SerialControllerMetaData(name);
        var newController = serialCoordinator.CreateController(() => { return metaData.Name; });
        controllerMetaData.Add(newController, metaData);

        EventsManager.Instance.SendEvent(new UIEvent_ControllerCreated(newController, metaData));
        // Opens at once when the master is live; otherwise it only records MasterNotLive.
        AttemptOpenSerialController(newController);
        return newController;
    }

    public void RestoreController(SerialController controller, SerialControllerMetaData metaData, int index)
    {
        Utils.Log("Restore controller with name: " + metaData.Name);

        // Inserting at index restores the controller's earlier position; index 0 makes it the
        // default controller again.
        serialCoordinator.InsertController(index, controller);
        controllerMetaData.Add(controller, metaData);

        EventsManager.Instance.SendEvent(new UIEvent_ControllerCreated(controller, metaData));
        AttemptOpenSerialController(controller);
    }

    /// <summary>
    /// Moves the deleted controller's effectors to the default controller. The controller leaves
    /// the list first, so deleting the default moves them to the next one.
    /// </summary>
    public List<IHardwareEffector> DeleteController(SerialController controller)
    {
        Utils.Log("Delete controller with name: " + controllerMetaData[controller].Name);
        // Stopped first, while its metadata still exists, so its port goes into the stopping
        // lists.
        StopController(controller);
        var effectorsToReassign = new List<IHardwareEffector>();
        // Copied so the reassigned effectors can still be returned after the metadata entry is
        // removed.
        effectorsToReassign.AddRange(controllerMetaData[controller].Effectors);
        // Removed before reassigning so GetDefaultController cannot return the controller being
        // deleted.
        serialCoordinator.RemoveController(controller);
        foreach (var effector in effectorsToReassign)
        {
            effector.DeregisterWithSerialController();
            effector.RegisterWithSerialController(GetDefaultController());
        }
        controllerMetaData.Remove(controller);

        EventsManager.Instance.SendEvent(new UIEvent_ControllerDestroyed(controller));
        return effectorsToReassign;
    }

    public SerialController GetDefaultController()
    {
        // The default is whichever controller comes first in the coordinator's order; with no
        // controllers, the list indexer throws.
        return serialCoordinator.GetControllers()[0];
    }

    public List<SerialController> GetAllControllers()
    {
        return serialCoordinator.GetControllers();
    }

    public SerialController GetControllerForHardwareEffector(IHardwareEffector effector)
    {
        // Returns the first controller whose metadata lists the effector, or null when none does.
        foreach (var controller in GetAllControllers())
        {
            if (controllerMetaData[controller].Effectors.Contains(effector))
            {
                return controller;
            }
        }

        return null;
    }

    public SerialController GetControllerForPortName(string portName)
    {
        foreach (var controller in serialCoordinator.GetControllers())
        {
            // Only started controllers count, and the match is on LastOpenedPort, so a controller
            // still waiting for its handshake already claims its port. A controller that is not
            // started never matches, including the one AttemptOpenSerialController is checking.
            if (controller.IsStarted && controllerMetaData[controller].LastOpenedPort == portName)
            {
                return controller;
            }
        }

        return null;
    }

    private IEnumerator AttemptStartControllers()
    {
        while (true)
        {
            // Waits before each scan, so the first scan happens searchInterval seconds after the
            // coroutine starts.
            yield return new WaitForSeconds(searchInterval);

            foreach (var controller in serialCoordinator.GetControllers())
            {
                // Unstarted controllers get another open attempt; that attempt returns early with
                // a status for paused, disabled or misconfigured ones.
                if (!controller.IsStarted)
                {
                    AttemptOpenSerialController(controller);
                }
                else if (controllerMetaData[controller].Status == SerialControllerStatus.Connected)
                {
                    // Connected controllers are checked for an unplugged port.
                    ConfirmControllerOpen(controller);
                }
            }
        }
    }

    /// <summary>
    /// Runs a series of checks in order; the first one that fails sets a status saying why and
    /// returns, and controller.Start is called only if every check passes. The search loop calls
    /// this on each scan for unstarted controllers, so a failed check is retried later.
    /// </summary>
    public void AttemptOpenSerialController(SerialController controller)
    {
        var metadata = controllerMetaData[controller];
        // A paused controller returns without a status change, so its last status stays visible.
        if (metadata.Paused)
        {
            return;
        }

        if (!live)
        {
            UpdateStatus(controller, SerialControllerStatus.MasterNotLive);
            return;
        }

        if (metadata.Disabled)
        {
            // A disabled controller keeps an error status (can't open port, command undelivered,
            // misc error, bad version) so the reason it was disabled stays shown; any other status
            // becomes ControllerNotLive.
            if (metadata.Status != SerialControllerStatus.CantOpenPort
                && metadata.Status != SerialControllerStatus.CommandUndelivered
                && metadata.Status != SerialControllerStatus.MiscError
                && metadata.Status != SerialControllerStatus.BadVersion)
            {
                UpdateStatus(controller, SerialControllerStatus.ControllerNotLive);
            }
            return;
        }

        if (metadata.UseExactPath && metadata.SearchExactPath == string.Empty)
        {
            UpdateStatus(controller, SerialControllerStatus.BadExactPort);
            return;
        }

        if (!metadata.UseExactPath && metadata.SearchQuery == string.Empty)
        {
            UpdateStatus(controller, SerialControllerStatus.EmptyQuery);
            return;
        }

        if (!metadata.UseExactPath)
        {
            // Two queries collide when either one contains the other, e.g. "usbmodem" and
            // "usbmodem14": a port named with usbmodem14 would match both. Each controller then
            // reports CollidedQuery on its own attempt. Exact-path controllers and empty queries
            // are left out of the comparison.
            var collidingQueries = false;
            foreach (var otherController in serialCoordinator.GetControllers())
            {
                if (otherController != controller)
                {
                    var otherMetadata = controllerMetaData[otherController];
                    if (!otherMetadata.UseExactPath && otherMetadata.SearchQuery != string.Empty)
                    {
                        if (otherMetadata.SearchQuery.Contains(metadata.SearchQuery) || metadata.SearchQuery.Contains(otherMetadata.SearchQuery))
                        {
                            collidingQueries = true;
                            break;
                        }
                    }
                }
            }
            if (collidingQueries)
            {
                UpdateStatus(controller, SerialControllerStatus.CollidedQuery);
                return;
            }
        }

        var allPortNames = SerialPortsUtility.GetAllPossiblePorts();

        string selectedPortName = string.Empty;
        bool tooManyQueryHits = false;
        foreach (string portName in allPortNames)
        {
            // Exact mode needs an equal string; query mode needs the query as a substring of the
            // port name.
            if ((metadata.UseExactPath && portName == metadata.SearchExactPath) || (!metadata.UseExactPath && portName.Contains(metadata.SearchQuery)))
            {
                // Only a second, different name counts as an extra hit, so a name listed twice
                // still selects one port; query "usbmodem" with ports "cu.usbmodem1" and
                // "cu.usbmodem2" gives MultipleQueryHits.
                if (selectedPortName == string.Empty)
                {
                    selectedPortName = portName;
                }
                else if (portName != selectedPortName)
                {
                    tooManyQueryHits = true;
                }
            }
        }
        if (tooManyQueryHits)
        {
            UpdateStatus(controller, SerialControllerStatus.MultipleQueryHits);
            return;
        }

        if (selectedPortName == string.Empty)
        {
            UpdateStatus(controller, SerialControllerStatus.NoPort);
            return;
        }


        // Another started controller already holds this port.
        if (GetControllerForPortName(selectedPortName) != null)
        {
            UpdateStatus(controller, SerialControllerStatus.CollidedController);
            return;
        }

        // The open is blocked if this controller's own stop is unconfirmed or if a stopping
        // controller is on the chosen port; OnControllerStopped clears these entries.
        foreach (var stoppingController in stoppingControllers)
        {
            if (stoppingController == controller || stoppingController.Port == selectedPortName)
            {
                UpdateStatus(controller, SerialControllerStatus.PortStillClosing);
                return;
            }
        }

        // Ports recorded by StopController are checked separately; OnControllerStopped removes
        // them when the library reports the port closed.
        foreach (var stoppingPort in stoppingPorts)
        {
            if (stoppingPort == selectedPortName)
            {
                UpdateStatus(controller, SerialControllerStatus.PortStillClosing);
                return;
            }
        }

        // Recorded before Start so GetControllerForPortName sees the claim at once and
        // OnHandshakeSuccessful can copy it into LastSuccessfulPort.
        metadata.LastOpenedPort = selectedPortName;
        // This manager is passed as the callback target, so handshake, error and stop results come
        // back through the On... methods below.
        controller.Start(selectedPortName, metadata.BaudRate, DRIVER_VERSION, this);
        
        // After a handshake timeout, the status stays HandshakeTimedOut across retries instead of
        // going back to WaitingForHandshake.
        if (metadata.Status != SerialControllerStatus.HandshakeTimedOut)
        {
            UpdateStatus(controller, SerialControllerStatus.WaitingForHandshake);
        }
    }

    /// <summary>
    /// Called on each scan for Connected controllers. If the port of the last successful handshake
    /// is no longer listed, e.g. the device was unplugged, the controller is stopped and marked
    /// NoPort; once it reports not started, the search loop tries to open it again.
    /// </summary>
    public void ConfirmControllerOpen(SerialController controller)
    {
        var allPorts = SerialPortsUtility.GetAllPossiblePorts();

        if (!allPorts.Contains(controllerMetaData[controller].LastSuccessfulPort))
        {
            StopController(controller);
            UpdateStatus(controller, SerialControllerStatus.NoPort);
        }
    }

    /// <summary>
    /// The state change runs from the Update queue. LastSuccessfulPort is set only here, from the
    /// port recorded before Start, and ConfirmControllerOpen watches it.
    /// </summary>
    public void OnHandshakeSuccessful(SerialController controller, string driverVersion)
    {
        Utils.Log("sucessful handshake on controller with name: " + controllerMetaData[controller].Name);

        serialTimeEvents.Enqueue(() =>
        {
            controllerMetaData[controller].LastSuccessfulPort = controllerMetaData[controller].LastOpenedPort;
            controllerMetaData[controller].DriverVersion = driverVersion;
            controllerMetaData[controller].AcceptingCommands = true;
            UpdateStatus(controller, SerialControllerStatus.Connected);
        });
    }

    /// <summary>
    /// Stores the version the device reported and marks BadVersion; the controller is not stopped
    /// or disabled here.
    /// </summary>
    public void OnHandshakeWrongVersion(SerialController source, string driverVersion)
    {
        Utils.Log("incorrect handshake version on controller with name: " + controllerMetaData[source].Name);

        serialTimeEvents.Enqueue(() =>
        {
            controllerMetaData[source].DriverVersion = driverVersion;
            UpdateStatus(source, SerialControllerStatus.BadVersion);
        });
    }

    /// <summary>
    /// The device answered but does not take commands, so AcceptingCommands is cleared and the
    /// status becomes NotAcceptingCommands.
    /// </summary>
    public void OnHandshakeListenOnly(SerialController source, string driverVersion)
    {
        Utils.Log("sucessful handshake (lisetn only) on controller with name: " + controllerMetaData[source].Name);

        serialTimeEvents.Enqueue(() =>
        {
            controllerMetaData[source].DriverVersion = driverVersion;
            controllerMetaData[source].AcceptingCommands = false;
            UpdateStatus(source, SerialControllerStatus.NotAcceptingCommands);
        });
    }

    /// <summary>
    /// Handles library errors in two stages: logging and the choice of branch by exception type
    /// happen immediately, while metadata changes, stopping, status and dialogs are queued for
    /// Update. Errors are ignored entirely while suppression is on after Clear.
    /// </summary>
    public void OnError(SerialController controller, Exception error, bool isFatal)
    {
        if (supressErrors)
        {
            return;
        }

        var capture = ExceptionDispatchInfo.Capture(error);

        if (capture != null)
        {
            Utils.Log("error on controller with name: " + controllerMetaData[controller].Name + ". " + capture.SourceException.Message);
            // Builds a diagnostic dump of every listed port and of each controller's started/open
            // state; a failing SanityCheckState is logged instead of ending the dump.
            string availableString = "";
            foreach (var port in SerialPortsUtility.GetAllPossiblePorts())
            {
                availableString += port;
                availableString += ", ";
            }
            Utils.Log("available ports: " + availableString);
            Utils.Log("controller status: ");
            foreach (var serialController in GetAllControllers())
            {
                try
                {
                    serialController.SanityCheckState();
                }
                catch(Exception checkError)
                {
                    Utils.Log(checkError.Message);
                }
                Utils.Log(controllerMetaData[serialController].Name + " is " + (serialController.IsStarted ? "Started" : "Stopped") + " and " + (serialController.IsOpen ? "Open" : "Closed") + (serialController.Port != string.Empty ? " On Port " + serialController.Port : string.Empty));
            }
            Utils.Log("error on controller with name: " + controllerMetaData[controller].Name + ". " + capture.SourceException.Message);

            // The dialog data is created now, but its body is written inside the queued action,
            // and only some branches show it.
            var modalData = new GenericModalData("Hardware driver error", "");

            Exception sourceException = capture.SourceException;
            // A handshake timeout changes only the status; the controller is neither stopped nor
            // disabled here.
            if (sourceException is HandshakeTimeoutException)
            {
                Utils.Log("handshake timeout on controller with name: " + controllerMetaData[controller].Name);

                serialTimeEvents.Enqueue(() =>
                {
                    UpdateStatus(controller, SerialControllerStatus.HandshakeTimedOut);
                });
            }
            else if (sourceException is SerialDeviceException deviceException)
            {
                // Device errors disable and stop the controller. The message is matched by
                // substring in the order below and the first match picks the text, so a message
                // holding several codes uses the earliest branch. Only "Access is denied" changes
                // the status from CantOpenPort, to PortIsBusy.
                serialTimeEvents.Enqueue(() =>
                {
                    Utils.Log("Device serial exception on controller with name: " + controllerMetaData[controller].Name);
                    controllerMetaData[controller].errorString = capture.SourceException.Message;
                    controllerMetaData[controller].Disabled = true;
                    StopController(controller);
                    var updatedStatus = SerialControllerStatus.CantOpenPort;

                    modalData.bodyText = "The hardware driver " + controllerMetaData[controller].Name + " reported an error: ";

                    if (deviceException.Message.Contains("errNoServoOnPin"))
                    {
                        modalData.bodyText += "No registered effector on given pin. ";
                    }
                    else if (deviceException.Message.Contains("errNoSpaceAvailable"))
                    {
                        modalData.bodyText += "The hardware driver reached the max number of allowed registered effectors. See Bottango Arduino ReadMe.txt for more info. ";
                    }
                    else if (deviceException.Message.Contains("errCmdTooLong") || deviceException.Message.Contains("errTooManyCommands") || deviceException.Message.Contains("errTooManyParams"))
                    {
                        modalData.bodyText += "The hardware driver received a faulty command. ";
                    }
                    else if (deviceException.Message.Contains("Permission"))
                    {
                        //ignore, check in "Access is denied".
                        modalData.bodyText += ". ";
                    }
                    else if (deviceException.Message.Contains("errServoCollision"))
                    {
                        modalData.bodyText += "Already registered effector on given pin. ";
                    }
                    else if (deviceException.Message.Contains("errSrv+Stp"))
                    {
                        modalData.bodyText += "The hardware driver has stepper motors enabled, and you are adding a servo. You cannot control both steppers and servos on the same hardware driver. Use a different driver for your servo, or disable steppers on this driver.";
                    }
                    else if (deviceException.Message.Contains("errI2COverrun"))
                    {
                        modalData.bodyText += "The hardware driver reached the max number of allowed registered i2c drivers of a single type. See Bottango Arduino ReadMe.txt for more info. ";
                    }
                    else if (deviceException.Message.Contains("errMissingLibrary"))
                    {
                        modalData.bodyText += "The hardware driver has not enabled support for the required external library. See Bottango Arduino ReadMe.txt for instructions on how to enable. ";
                    }
                    else if (deviceException.Message.Contains("errInvalidPin"))
                    {
                        modalData.bodyText += "The entered pin is not valid for this kind of effector. ";
                    }
                    else if (deviceException.Message.Contains("errEnStep"))
                    {
                        modalData.bodyText += "The hardware driver has not enabled support for stepper motors. See Bottango Arduino ReadMe.txt for instructions on how to enable.";
                    }
                    else if (deviceException.Message.Contains("Access is denied"))
                    {
                        updatedStatus = SerialControllerStatus.PortIsBusy;
                        modalData.bodyText += "The requested port: " + controllerMetaData[controller].LastOpenedPort + " is currently busy.\n\n" +
                            "Make sure you don't have any other open serial applications (like a serial monitor).\nYou can also try unplugging and replugging in your device.";
                    }
                    else
                    {
                        modalData.bodyText += deviceException.Message + ".";
                    }

                    // Appended to every device-error message.
                    modalData.bodyText += "The hardware driver has been set to not live.";
                    UpdateStatus(controller, updatedStatus);

                    EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
                });
            }
            else if (sourceException is CommandUndeliverableException)
            {
                Utils.Log("Command Undeliverable exception on controller with name: " + controllerMetaData[controller].Name);
                // An undelivered command disables and stops the controller and shows a dialog; it
                // stays off until SetControllerLive enables it again.
                serialTimeEvents.Enqueue(() =>
                {
                    controllerMetaData[controller].errorString = capture.SourceException.Message;
                    controllerMetaData[controller].Disabled = true;
                    StopController(controller);
                    UpdateStatus(controller, SerialControllerStatus.CommandUndelivered);

                    modalData.bodyText = "The hardware driver " + controllerMetaData[controller].Name +
                        " reported an error: Command not recieved. " +
                        "The hardware driver has been set to not live.";
                    EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
                });
            }
            else if (sourceException is DeviceResetException)
            {
                Utils.Log("Device reset exception on controller with name: " + controllerMetaData[controller].Name);

                // A reset stops the controller without disabling it, so the search loop reopens it
                // on a later scan.
                serialTimeEvents.Enqueue(() =>
                {
                    StopController(controller);
                    UpdateStatus(controller, SerialControllerStatus.Resetting);
                });
            }
            else if (sourceException is System.Threading.ThreadInterruptedException)
            {
                Utils.Log("Thread interrupt exception on controller with name: " + controllerMetaData[controller].Name);
                // An interrupt also leaves the controller enabled; it is stopped, shown as
                // ControllerNotLive and retried by the search loop.
                serialTimeEvents.Enqueue(() =>
                {
                    StopController(controller);
                    UpdateStatus(controller, SerialControllerStatus.ControllerNotLive);
                });
            }
            else
            {
                Utils.Log("Unhandled exception on controller with name: " + controllerMetaData[controller].Name);
                // Any other exception disables the controller with MiscError and shows the
                // exception message.
                serialTimeEvents.Enqueue(() =>
                {
                    controllerMetaData[controller].errorString = capture.SourceException.Message;
                    controllerMetaData[controller].Disabled = true;
                    StopController(controller);
                    UpdateStatus(controller, SerialControllerStatus.MiscError);

                    modalData.bodyText = "The hardware driver " + controllerMetaData[controller].Name + " reported an error: " +
                        capture.SourceException.Message;

                    EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(modalData));
                });
            }
        }
    }

    /// <summary>
    /// Required by the callback interface; reported positions are ignored.
    /// </summary>
    public void OnMotorPositionReported(SerialController controller, float position)
    {
    }





    /// <summary>
    /// Stores the status and broadcasts it; library callbacks reach this through the queue, so
    /// their UI events are sent from Update.
    /// </summary>
    private void UpdateStatus(SerialController controller, SerialControllerStatus status)
    {

        controllerMetaData[controller].Status = status;

        EventsManager.Instance.SendEvent(new JalveVio.Bottango.UI.UIEvent_ControllerStatusChanged(controller, status));
    }



    /// <summary>
    /// Acts only on a change of state; calling it with the current value just logs.
    /// </summary>
    public void SetLive(bool live)
    {
        Utils.Log("Set master live: " + live.ToString());

        if (!this.live && live)
        {
            // Set before the loop because AttemptOpenSerialController returns MasterNotLive while
            // live is false.
            this.live = true;
            foreach (var controller in GetAllControllers())
            {
                AttemptOpenSerialController(controller);
            }

            searchCoroutine = StartCoroutine(AttemptStartControllers());

            EventsManager.Instance.SendEvent(new UIEvent_MasterLiveStateChanged(true));
        }

        if (this.live && !live)
        {
            if (searchCoroutine != null)
            {
                StopCoroutine(searchCoroutine);
            }

            StopAll();

            // Every controller, stopped or not, is marked MasterNotLive before the flag drops.
            foreach (var controller in GetAllControllers())
            {
                UpdateStatus(controller, SerialControllerStatus.MasterNotLive);
            }

            this.live = false;
            EventsManager.Instance.SendEvent(new UIEvent_MasterLiveStateChanged(false));
        }
    }

    /// <summary>
    /// Changes Disabled only when it differs from the request. Enabling tries to open right away;
    /// disabling only stops, and while the master is live, the next scan finds the controller
    /// unstarted and disabled and sets ControllerNotLive unless an error status is showing.
    /// </summary>
    public void SetControllerLive(SerialController controller, bool live)
    {
        Utils.Log("Set controller live: " + controllerMetaData[controller].Name);
        var metaData = controllerMetaData[controller];
        if (metaData.Disabled && live)
        {
            metaData.Disabled = false;
            AttemptOpenSerialController(controller);
        }
        else if (!metaData.Disabled && !live)
        {
            metaData.Disabled = true;
            StopController(controller);
        }
    }

    private void Update()
    {
        // Dequeues until the queue is empty, so actions enqueued by earlier actions in the same
        // pass also run this frame.
        Action eventAction;
        while (serialTimeEvents.TryDequeue(out eventAction))
        {
            eventAction();
        }
    }

    /// <summary>
    /// Clears effector curves on every controller without stopping any of them.
    /// </summary>
    public void StopAllMovement()
    {
        Utils.Log("Stop all movement");

        foreach (var controller in GetAllControllers())
        {
            controller.ClearAllEffectorCurves();
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_NewProjectLoaded)
        {
            InitAsNew();
        }
    }

    /// <summary>
    /// Only a started controller is stopped. It and its port go into the stopping lists before
    /// Stop, so AttemptOpenSerialController will not reopen either until OnControllerStopped
    /// reports the port closed; repeated calls add no duplicates.
    /// </summary>
    public void StopController(SerialController controller)
    {
        Utils.Log("Stop controller: " + controllerMetaData[controller].Name);

        if (controller.IsStarted)
        {
        
            if (!stoppingControllers.Contains(controller))
            {
                stoppingControllers.Add(controller);
            }

            // An empty Port is not recorded.
            if (controller.Port != string.Empty && !stoppingPorts.Contains(controller.Port))
            {
                stoppingPorts.Add(controller.Port);
            }

            controller.Stop();

            // Motors on this controller are marked unsynchronized after the stop.
            foreach (var effector in controllerMetaData[controller].Effectors)
            {
                if (effector is Motor)
                {
                    (effector as Motor).SetSynchronized(false);
                }
            }
        }
        else
        {
            Utils.Log("Controller already stopped: " + controllerMetaData[controller].Name);
        }
    }

    /// <summary>
    /// Called when the library finishes a stop. The metadata check lets it run for a controller
    /// already removed by DeleteController or Clear. Removing the entries here is what allows the
    /// controller and port to be opened again.
    /// </summary>
    public void OnControllerStopped(SerialController source, string portName)
    {
        Utils.Log("Stop controller completed on port: " + portName + (controllerMetaData.ContainsKey(source) ? " name: " + controllerMetaData[source].Name : ""));
        
        if (stoppingControllers.Contains(source))
        {
            stoppingControllers.Remove(source);
        }

        if (stoppingPorts.Contains(portName))
        {
            stoppingPorts.Remove(portName);
        }
    }


    /// <summary>
    /// Adapter handed to SerialLibrary.Setup in Awake; each message is queued and written to
    /// LogManager from Update.
    /// </summary>
    public class UnityLogger : ILogger
    {
        private SerialCommsManager commsManager;

        public void log(string msg)
        {
            commsManager.serialTimeEvents.Enqueue(() => {
                LogManager.Instance.Log(msg);
            });
        }

        public UnityLogger(SerialCommsManager commsManager)
        {
            this.commsManager = commsManager;
        }
    }
}
