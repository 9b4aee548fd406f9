/*
 * Row for one motor showing its status, name, live state and an icon chosen by type (servo or
 * stepper). SetLive asks the motor to change state; on success it sends a live-changed event, and
 * when going live is refused it reverts the toggle and shows a modal with the collision reason.
 * SelectMotor switches to configure mode, selects the motor and zooms the camera.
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

public class HardwareStatusMenuMotorCell : MonoBehaviour
{
    [SerializeField] EffectorStatusIndicator statusIndicator = default;
    [SerializeField] TextMeshProUGUI nameText = default;
    [SerializeField] JalveVioToggle liveToggle = default;
    [SerializeField] TextMeshProUGUI liveStatusText = default;

    [SerializeField] Sprite servoSprite = default;
    [SerializeField] Sprite stepperSprite = default;

    [SerializeField] Image icon = default;

    Motor motor = null;

    public void Configure(Motor motor)
    {
        this.motor = motor;
        statusIndicator.Configure(motor);
        nameText.text = motor.Name;
        liveToggle.SetState(motor.live);
        liveStatusText.text = (motor.live) ? "LIVE" : "OFF";

        // A motor that is neither Servo nor Stepper keeps the icon's existing sprite.
        if(motor is Servo)
        {
            icon.sprite = servoSprite;
        }
        else if(motor is Stepper)
        {
            icon.sprite = stepperSprite;
        }
    }

    public void SetLive(bool live)
    {
        motor.SetLive(live);
        // Success is judged by whether the motor's live flag now matches the request.
        if (motor.live == live)
        {
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(motor, motor.live));
        }
        else
        {
            if(live == true)
            {
                liveToggle.SetState(false, true);
                // Queried after the refusal to get the collision kind and the colliding effector.
                EffectorPart.CouldGoLiveResult couldGoLiveResult = motor.GetCouldGoLiveResult();

                // Stays empty for any result other than the two collision kinds, giving the modal
                // an empty body.
                string failReason = "";
                if(couldGoLiveResult.result == EffectorPart.CouldGoLiveResult.Result.OtherEffectorCollision)
                {
                    failReason = "This motor cannot be set live. It has the same driver and configuration as another motor: " + ((Part)couldGoLiveResult.collidedEffector).Name + ".";
                }
                else if(couldGoLiveResult.result == EffectorPart.CouldGoLiveResult.Result.SelfCollision)
                {
                    failReason = "This motor cannot be set live. It has the the same pin used more than once.";
                }
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(new GenericModalData("Can't set this motor live", failReason )));
            }
        }
        
    }

    public void SelectMotor()
    {
        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Configure);
        // Mode is set before selecting, so the selection happens in configure mode.
        StudioSelectionManager.Instance.PartSelectionSet.SetSelection(motor);
        CameraControl.Instance.SetZoom();
    }
}
