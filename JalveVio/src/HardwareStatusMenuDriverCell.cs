/*
 * Row for one serial controller showing its status, name and live state, all taken from
 * SerialCommsManager's metadata for that controller. Configure spawns one child cell for each
 * effector of type Motor, EventCaster or BotAudioEffector, cloned from hidden templates.
 * SetDriverLive forwards the toggle to the manager, and SelectDriver announces the controller and
 * switches the hardware menu to its configure view.
 */
using BotTangoSerial;
using DG.Tweening;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class HardwareStatusMenuDriverCell : MonoBehaviour
{
    [SerializeField] ControllerStatusIndicator statusIndicator = default;
    [SerializeField] TextMeshProUGUI nameText = default;
    [SerializeField] JalveVioToggle liveToggle = default;
    [SerializeField] TextMeshProUGUI liveStatusText = default;
    [SerializeField] HardwareStatusMenuMotorCell motorCellTemplate = default;
    [SerializeField] HardwareStatusMenuEventCell eventCellTemplate = default;
    [SerializeField] HardwareStatusMenuAudioCell audioCellTemplate = default;

    [SerializeField] HardwareMenu hardwareMenu;

    SerialController controller = null;

    public void Configure(SerialController controller)
    {
        // Templates are active while cloning so the clones are active, and they are hidden again
        // after the loop.
        motorCellTemplate.gameObject.SetActive(true);
        eventCellTemplate.gameObject.SetActive(true);
        audioCellTemplate.gameObject.SetActive(true);
        
        this.controller = controller;
        statusIndicator.Configure(controller);
        nameText.text = controller.Name;
        // Live means the controller's metadata is not marked Disabled.
        liveToggle.SetState(!SerialCommsManager.Instance.controllerMetaData[controller].Disabled);
        liveStatusText.text = (!SerialCommsManager.Instance.controllerMetaData[controller].Disabled) ? "LIVE" : "OFF";
        // Types are tested in order Motor, EventCaster, BotAudioEffector; an effector of any other
        // type gets no cell.
        foreach (IHardwareEffector motor in SerialCommsManager.Instance.controllerMetaData[controller].Effectors)
        {
            if (motor is Motor)
            {
                GameObject clone = Instantiate(motorCellTemplate, motorCellTemplate.transform.parent).gameObject;
                clone.GetComponent<HardwareStatusMenuMotorCell>().Configure(motor as Motor);
            }
            else if (motor is EventCaster)
            {
                GameObject clone = Instantiate(eventCellTemplate, eventCellTemplate.transform.parent).gameObject;
                clone.GetComponent<HardwareStatusMenuEventCell>().Configure(motor as EventCaster);
            }
            else if (motor is BotAudioEffector)
            {
                GameObject clone = Instantiate(audioCellTemplate, audioCellTemplate.transform.parent).gameObject;
                clone.GetComponent<HardwareStatusMenuAudioCell>().Configure(motor as BotAudioEffector);
            }
        }
        motorCellTemplate.gameObject.SetActive(false);
        eventCellTemplate.gameObject.SetActive(false);
        audioCellTemplate.gameObject.SetActive(false);
    }

    public void SetDriverLive(bool live)
    {
        SerialCommsManager.Instance.SetControllerLive(controller, live);
        // The status text is read back from the metadata after the request, so it shows the
        // resulting state rather than the requested one.
        liveStatusText.text = (!SerialCommsManager.Instance.controllerMetaData[controller].Disabled) ? "LIVE" : "OFF";
    }

    public void SelectDriver()
    {
        EventsManager.Instance.SendEvent(new UIEvent_ControllerSelected(controller));
        hardwareMenu.SetConfigure();
    }
}
