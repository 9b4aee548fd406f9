/*
 * Shows a motor's name and icon, then each frame turns the driver's current target movement into a
 * whole-number signal between the motor's minimum and maximum. Steppers get a rotation-direction
 * sprite, and other motors get their signal description.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnimationTrackMotorSubcell : AnimationTrackBaseSubcell
{
    Motor motor;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI signalText;
    [SerializeField] private Image motorImage;
    [SerializeField] private SerializedIconProvider iconProvider;

    private bool configured = false;
    public void Configure(Motor motor)
    {
        configured = true;
        this.motor = motor;
        // The text and image fields are optional, and each one is set only when it is assigned.
        if (nameText != null)
        {
            nameText.text = motor.Name;
        }
        if (motorImage != null)
        {
            iconProvider.SetIcon(motorImage, motor);
        }
    }

    private void Update()
    {
        if (!configured)
        {
            return;
        }

        if (signalText == null)
        {
            return;
        }

        // For example, min 1000, max 2000 and targetMovement 0.25 give 1250; Mathf.Lerp clamps the
        // fraction to 0..1.
        int signal = Mathf.RoundToInt(Mathf.Lerp(motor.GetMinSignal(), motor.GetMaxSignal(), (motor.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement));

        if (motor is Stepper)
        {
            // A negative signal picks the counter-clockwise sprite, and zero counts as clockwise.
            string spriteTag = (signal < 0) ? "<sprite name=\"CounterClockwise\">" : "<sprite name=\"Clockwise\">";
            signalText.text = signal.ToString() + " " + spriteTag;
        }
        else
        {
            signalText.text = signal.ToString() + " " + motor.GetSignalDescription();
        }

    }

}
