/*
 * Holds the motor model's scene pieces. It colors the main and secondary renderers, turns the horn
 * transform for a movement value, and shows or hides the slider billboard. Configure must supply
 * the motor before SetMovement is called. Start points the billboard at the camera and hides it.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango;

public class MotorViewPrefab : MonoBehaviour
{
    [SerializeField]
    protected Transform rotationPoint;

    [SerializeField]
    protected List<MeshRenderer> mainMat;

    [SerializeField]
    protected List<MeshRenderer> secondaryMat;

    [SerializeField]
    protected float secondaryColorLerpValue;

    [SerializeField]
    protected MotorSliderViewCanvas motorSliderViewCanvas;
    
    [SerializeField]
    private StudioBillboard slideBillboard;

    private Motor motor;

    public void Configure(Motor motor)
    {
        this.motor = motor;
    }

    public virtual void SetColor(Color color)
    {
        foreach (MeshRenderer mr in mainMat)
        {
            mr.material.color = color;
        }

        foreach (MeshRenderer mr in secondaryMat)
        {
            // Secondary parts move toward black by secondaryColorLerpValue; a value of 0.5 lands
            // half-way between the color and black.
            mr.material.color = Color.Lerp(color, Color.black, secondaryColorLerpValue);
        }
    }

    public virtual void Start()
    {
        slideBillboard.target = CameraControl.Instance.GetCamera().transform;
        slideBillboard.gameObject.SetActive(false);
    }

    public virtual void ShowMotorSlider(Motor motor)
    {
        slideBillboard.gameObject.SetActive(true);
        motorSliderViewCanvas.Show(motor);
    }

    public virtual void HideMotorSlider()
    {
        motorSliderViewCanvas.Hide();
        slideBillboard.gameObject.SetActive(false);
    }

    public virtual void UpdateSliderPosition()
    {
        motorSliderViewCanvas.UpdateSliderPosition();
    }
    public void SetMovement(float movement)
    {
        // Maps movement 0..1 across a horn range centered on zero, reversed when not clockwise,
        // then adds the offset. For example, range 180, clockwise, movement 0.25 and offset 10
        // give -45 + 10 = -35 degrees about Y.
        float horn = Mathf.Lerp(motor.hornRange / -2f, motor.hornRange / 2f, motor.hornClockwise ? movement : (1.0f - movement));
        horn += motor.hornOffset;
        rotationPoint.localRotation = Quaternion.Euler(new Vector3(0f, horn, 0f));
    }

}
