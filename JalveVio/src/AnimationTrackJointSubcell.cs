/*
 * Shows a joint's name and, each frame, a live offset label taken from the joint's animatable
 * driver. The label is an axis prefix with a tinted X, Y or Z letter, followed by the signed
 * offset to two decimals. Update does nothing until Configure has set the joint.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnimationTrackJointSubcell : AnimationTrackBaseSubcell
{
    ArticulationJoint joint;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI offsetText;

    private bool configured = false;
    public void Configure(ArticulationJoint joint)
    {
        configured = true;
        this.joint = joint;
        nameText.text = joint.Name;
    }

    private void Update()
    {
        if (!configured)
        {
            return;
        }

        // The driver is cast to the joint-specific type to read the offset for the current
        // movement.
        ArticulationJointAnimatableDriver animatableDriver = joint.GetAnimatableDriver() as ArticulationJointAnimatableDriver;
        float movement = animatableDriver.GetOffsetForCurrentMovement();

        string text = string.Empty;

        switch (joint.axis)
        {
            case ArticulationJoint.AxisType.PosX:
                text = "Pos <color=#e1000088>X</color>: ";
                break;
            case ArticulationJoint.AxisType.PosY:
                text = "Pos <color=#c5b00088>Y</color>: ";
                break;
            case ArticulationJoint.AxisType.PosZ:
                text = "Pos <color=#2B36B788>Z</color>: ";
                break;
            case ArticulationJoint.AxisType.RotX:
                text = "Rot <color=#e1000088>X</color>: ";
                break;
            case ArticulationJoint.AxisType.RotY:
                text = "Rot <color=#c5b00088>Y</color>: ";
                break;
            case ArticulationJoint.AxisType.RotZ:
                text = "Rot <color=#2B36B788>Z</color>: ";
                break;
            // An axis with no matching case leaves the prefix empty, so only the signed number is
            // shown.
            default:
                break;
        }

        // Zero counts as positive, so it shows "+0.00"; -0.5 shows "-0.50".
        if (movement >= 0)
        {
            text += "+";
        }
        else
        {
            text += "-";
        }
        // The absolute value is formatted because the sign was already added above, which avoids
        // "--0.50".
        text += Mathf.Abs(movement).ToString("F2");
        offsetText.text = text;
    }
}
