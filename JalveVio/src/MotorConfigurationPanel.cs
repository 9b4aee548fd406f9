/*
 * Hosts the min, max and home gizmos for the selected motor, using one set for servos and custom
 * motors and another for steppers, and lets the user test-move the motor to those positions.
 * UpdateSelectedMotor clears all six gizmos, configures and shows the set that matches the motor,
 * and starts with home active. TestMovement jogs the motor toward the chosen position, records the
 * signal in lastTestedSignal and makes the tested gizmo active. The gizmos compare their signals
 * against lastTestedSignal to decide whether their test buttons are enabled.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class MotorConfigurationPanel : BaseMenu
{
    /// <summary>
    /// Selects which signal a gizmo edits and which gizmo is highlighted as active.
    /// </summary>
    public enum GizmoState
    {
        Min,
        Home,
        Max,
    }

    [SerializeField] protected TextMeshProUGUI titleText;
    [SerializeField] protected GameObject motorParent;
    [SerializeField] protected MotorConfigurationGizmo motorMinGizmo;
    [SerializeField] protected MotorConfigurationGizmo motorMaxGizmo;
    [SerializeField] protected MotorConfigurationGizmo motorHomeGizmo;
    [SerializeField] protected GameObject stepperParent;
    [SerializeField] protected MotorConfigurationGizmo stepperMinGizmo;
    [SerializeField] protected MotorConfigurationGizmo stepperMaxGizmo;
    [SerializeField] protected MotorConfigurationGizmo stepperHomeGizmo;

    protected Motor motor;

    /// <summary>
    /// Null until the first test of the selected motor. A test that would resend this same signal does nothing.
    /// </summary>
    public int? lastTestedSignal;

    /// <summary>
    /// Defaults to Min, the first enum value, and is used to hide the previously active gizmo
    /// before the new one is shown.
    /// </summary>
    private GizmoState currentGizmoState;

    public override void Configure()
    {
        UpdateSelectedMotor();
        UpdateTestButtons();
    }

    public virtual void UpdateSelectedMotor()
    {
        ISelectable selectedItem = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
        if (selectedItem != null && selectedItem is Motor)
        {
            // Switching to a different motor resets lastTestedSignal, so a test of the previous
            // motor does not disable this motor's buttons.
            if (motor != selectedItem)
            {
                lastTestedSignal = null;
            }
            motor = selectedItem as Motor;
        }
        else
        {
            // The previous motor, if there is one, is kept and reconfigured below.
            Debug.LogError("Motor config panel shown when Motor not selected");
        }

        // All six gizmos are cleared before any is configured, which drops the event registrations
        // and field handlers from the previous setup; the unused set stays cleared.
        motorMinGizmo.Clear();
        motorMaxGizmo.Clear();
        motorHomeGizmo.Clear();

        stepperMinGizmo.Clear();
        stepperMaxGizmo.Clear();
        stepperHomeGizmo.Clear();

        if (motor is Servo || motor is CustomMotor)
        {
            motorParent.SetActive(true);
            stepperParent.SetActive(false);

            motorMinGizmo.Configure(motor, this);
            motorMaxGizmo.Configure(motor, this);
            motorHomeGizmo.Configure(motor, this);
            if (motor is Servo)
            {
                titleText.text = "Servo PWM Configuration";
            }
            else
            {
                titleText.text = "Custom Motor Signal Configuration";
            }
        }

        if (motor is Stepper)
        {
            motorParent.SetActive(false);
            stepperParent.SetActive(true);

            stepperMinGizmo.Configure(motor, this);
            stepperMaxGizmo.Configure(motor, this);
            stepperHomeGizmo.Configure(motor, this);

            titleText.text = "Stepper Steps Configuration";
        }
        SetGizmoActive(GizmoState.Home);
        UpdateTestButtons();
    }

    public void SetGizmoActive(GizmoState state)
    {
        MotorConfigurationGizmo gizmoMin = null;
        MotorConfigurationGizmo gizmoMax = null;
        MotorConfigurationGizmo gizmoHome = null;

        if (motor is Servo || motor is CustomMotor)
        {
            gizmoMin = motorMinGizmo;
            gizmoMax = motorMaxGizmo;
            gizmoHome = motorHomeGizmo;
        }
        if (motor is Stepper)
        {
            gizmoMin = stepperMinGizmo;
            gizmoMax = stepperMaxGizmo;
            gizmoHome = stepperHomeGizmo;
        }

        // Requires the motor to be a servo, custom motor or stepper, since only then are the gizmo
        // variables assigned.
        switch (currentGizmoState)
        {
            case GizmoState.Home:
                gizmoHome.SetInactive();
                break;

            case GizmoState.Min:
                gizmoMin.SetInactive();
                break;

            case GizmoState.Max:
                gizmoMax.SetInactive();
                break;
        }

        switch (state)
        {
            case GizmoState.Home:
                gizmoHome.SetActive();
                break;

            case GizmoState.Min:
                gizmoMin.SetActive();
                break;

            case GizmoState.Max:
                gizmoMax.SetActive();
                break;
        }

        currentGizmoState = state;
    }

    public virtual void TestMovement(GizmoState gizmo)
    {
        int testSignal = 0;
        if (gizmo == GizmoState.Min)
        {
            testSignal = motor.GetMinSignal();
        }
        else if (gizmo == GizmoState.Max)
        {
            testSignal = motor.GetMaxSignal();
        }
        else
        {
            testSignal = motor.GetHomeSignal();
        }

        // Testing the same signal twice in a row does nothing. For example, after testing home at
        // 1500, a second test at 1500 is ignored until a different signal is tested or the motor
        // changes.
        if (lastTestedSignal.HasValue && testSignal == lastTestedSignal.Value)
        {
            return;
        }

        // The jog target is a 0 to 1 fraction: 0 for min, 1 for max, and for home its position in
        // the range, such as 0.25 for home 1250 between 1000 and 2000.
        float testPercent = 0;
        if (gizmo == GizmoState.Max)
        {
            testPercent = 1;
        }
        else if (gizmo == GizmoState.Home)
        {
            testPercent = Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal());
        }

        List<IAnimatableDriverTarget> animatableDriversToJog = new List<IAnimatableDriverTarget>();
        animatableDriversToJog.Add(new MovementDriverTarget(motor.GetAnimatableDriver(), testPercent));

        // send the jog to the Jogger for completion
        Jogger.JogParams jogParams = new Jogger.JogParams(animatableDriversToJog);
        jogParams.curved = true;
        jogParams.forceIfAlreadyAtTarget = true;
        jogParams.instant = false;
        Jogger.SendJog(jogParams);

        lastTestedSignal = testSignal;

        // A test also makes the tested gizmo the active one.
        if (gizmo == GizmoState.Min)
        {
            SetGizmoActive(GizmoState.Min);
        }
        else if (gizmo == GizmoState.Max)
        {
            SetGizmoActive(GizmoState.Max);
        }
        else
        {
            SetGizmoActive(GizmoState.Home);
        }

        UpdateTestButtons();
    }

    private void UpdateTestButtons()
    {
        if (motor is Servo || motor is CustomMotor)
        {
            motorMinGizmo.UpdateTestButtonState();
            motorMaxGizmo.UpdateTestButtonState();
            motorHomeGizmo.UpdateTestButtonState();
        }

        if (motor is Stepper)
        {
            stepperMinGizmo.UpdateTestButtonState();
            stepperMaxGizmo.UpdateTestButtonState();
            stepperHomeGizmo.UpdateTestButtonState();
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        if (baseEvent is UIEvent_EffectorLiveChanged || baseEvent is UIEvent_ControllerStatusChanged || baseEvent is UIEvent_MasterLiveStateChanged)
        {
            UpdateTestButtons();
        }
    }
}
