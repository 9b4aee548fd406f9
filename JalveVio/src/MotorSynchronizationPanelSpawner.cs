/*
 * Shows the synchronization panel when synchronization begins. It removes the panel through
 * tab-fill events when synchronization ends or can no longer continue: a master live state change,
 * the motor's controller leaving the Connected state, or the motor going not live. To close, the
 * spawner sends its own end event for the stored motor. eatEndSync then makes it skip that event
 * when it comes back through HandleEvent.
 */
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class MotorSynchronizationPanelSpawner : BaseMenuSpawner
{
    private Motor currentMotor;
    /// <summary>
    /// Set just before this spawner sends its own end event, so the next end event it sees is
    /// ignored rather than treated as a new request to close.
    /// </summary>
    private bool eatEndSync = false;

    protected override void Awake()
    {
        base.Awake();
        StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnSelectionChanged;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnSelectionChanged;
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_BeginMotorSynchronization begin)
        {
            Show();
            ((MotorSynchronizationPanel)clone).Configure(begin.motor);
            currentMotor = begin.motor;
            // The tab-fill spawn event carries this spawner's rect height.
            EventsManager.Instance.SendEvent(new UIEvent_TabContentFillSpawned(this, ((RectTransform)transform).rect.height));
        }
        else if (baseEvent is UIEvent_EndMotorSynchronization)
        {
            if (eatEndSync)
            {
                eatEndSync = false;
                return;
            }
            // An end request from elsewhere acts only while the panel is shown. It then resends
            // the end event with the stored motor and sets eatEndSync so that the resent event is
            // skipped.
            if (IsShown)
            {
                eatEndSync = true;
                EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
                EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(currentMotor));
                currentMotor = null;
            }
        }
        else if (baseEvent is UIEvent_MasterLiveStateChanged)
        {
            if (IsShown)
            {
                eatEndSync = true;
                EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
                EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(currentMotor));
                currentMotor = null;
            }
        }
        else if (baseEvent is UIEvent_ControllerStatusChanged ucsc)
        {
            if (IsShown && currentMotor != null)
            {
                // Only the current motor's controller matters, and the panel closes when that
                // controller's status is anything but Connected.
                if (currentMotor.serialController == ucsc.serialController)
                {
                    if (SerialCommsManager.Instance.controllerMetaData[ucsc.serialController].Status != SerialControllerStatus.Connected)
                    {
                        eatEndSync = true;
                        EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
                        EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(currentMotor));
                        currentMotor = null;
                    }
                }
            }
        }
        else if (baseEvent is UIEvent_EffectorLiveChanged uelc)
        {
            if (IsShown && currentMotor != null)
            {
                if (currentMotor == uelc.effector)
                {
                    if (!uelc.isLive)
                    {
                        eatEndSync = true;
                        EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
                        EventsManager.Instance.SendEvent(new UIEvent_EndMotorSynchronization(currentMotor));
                        currentMotor = null;
                    }
                }
            }
        }
        // The base handler runs after the cases above, for every event type.
        base.HandleEvent(baseEvent);
    }

    private void OnSelectionChanged(ISelectable selectedItem)
    {
        // In configure mode, selecting nothing or a non-motor removes the panel's tab fill. No
        // end-synchronization event is sent here.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Configure)
        {
            if (selectedItem == null || !(selectedItem is Motor))
            {
                EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
            }
        }
    }
}
