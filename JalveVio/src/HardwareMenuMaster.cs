/*
 * Mirrors the master live switch (SerialCommsManager.live) and the project-wide liveOnLaunch
 * default into two toggles and a status light. Configure runs on every enable with non-animated
 * updates. After that, UIEvent_MasterLiveStateChanged drives the live toggle and light, and undo
 * apply or revert of MasterLiveOnLaunchChangedCommandState resets the launch toggle from the
 * state's stored values.
 */
#region Usings

using BotTangoSerial;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

#endregion // Usings

public class HardwareMenuMaster : MonoBehaviour, IEventResponder
{
    #region Events

    [SerializeField] private StatusIndicator masterStatusIndicator;
    [SerializeField] private JalveVioToggle masterToggle;
    [SerializeField] private JalveVioToggle masterLiveOnLaunchToggle;

    #endregion // Events

    #region Event Handling

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null) { EventsManager.Instance.RegisterResponder(this, false); }
    }

    private void OnEnable()
    {
        Configure();
    }

    #endregion // Event Handling

    #region Public Methods

    public void Configure()
    {
        masterToggle.SetState(SerialCommsManager.Instance.live, false);
        masterLiveOnLaunchToggle.SetState(ProjectDefaults.Instance.defaults.liveOnLaunch, false);

        masterStatusIndicator.UpdateStatusNonAnimated(SerialCommsManager.Instance.live
                                                  ? StatusIndicatiorColor.Green
                                                  : StatusIndicatiorColor.Red);

    }

    /// <summary>
    /// The toggle and light are not set here; HandleEvent updates them when
    /// UIEvent_MasterLiveStateChanged arrives.
    /// </summary>
    public void HandleMasterToggleChanged(bool value)
    {
        SerialCommsManager.Instance.SetLive(value);
    }

    public void HandleMasterLiveOnLaunch(bool value)
    {
        // Built before the default changes, so its constructor sees the old value; newValue is set
        // afterwards.
        MasterLiveOnLaunchChangedCommandState newState = new MasterLiveOnLaunchChangedCommandState();
        ProjectDefaults.Instance.defaults.liveOnLaunch = value;
        newState.newValue = value;
        StudioUndo.Instance.RegisterCommandState(newState);
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        UIEvent_MasterLiveStateChanged masterStatusEvent = baseEvent as UIEvent_MasterLiveStateChanged;
        UIEvent_UndoStackChanged undoStackEvent;

        if (masterStatusEvent != null)
        {
            masterToggle.SetState(masterStatusEvent.isLive, true);
            masterStatusIndicator.UpdateStatus(masterStatusEvent.isLive
                                           ? StatusIndicatiorColor.Green
                                           : StatusIndicatiorColor.Red);
        }
        else if ((undoStackEvent = baseEvent as UIEvent_UndoStackChanged) != null)
        {
            if(undoStackEvent.commandState is MasterLiveOnLaunchChangedCommandState)
            {
                // Register changes are ignored since the user already set the toggle. Apply
                // restores newValue and Revert restores oldValue, both read from the state rather
                // than from ProjectDefaults.
                if(undoStackEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Apply)
                {
                    masterLiveOnLaunchToggle.SetState((undoStackEvent.commandState as MasterLiveOnLaunchChangedCommandState).newValue, true);
                }
                else if (undoStackEvent.stackChangeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
                {
                    masterLiveOnLaunchToggle.SetState((undoStackEvent.commandState as MasterLiveOnLaunchChangedCommandState).oldValue, true);
                }
            }
        }
    }
    #endregion // Public Methods
}
