/*
 * Drives one gizmo of the motor configuration panel, which edits the minimum, maximum or home
 * signal of the selected motor as chosen by gizmoState. Configure must run before use: it
 * registers for events, binds the signal field and the optional movement field, and sets the
 * title. Clear undoes the registration and the focus handlers. Typed signal values go to
 * cachedSignal and reach the motor only when focus ends, inside an undo command state created at
 * focus start and registered at focus end. Each signal change is broadcast as an event, so a home
 * gizmo can refresh its label and knob angle.
 */
using TMPro;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class MotorConfigurationGizmo : MonoBehaviour, IEventResponder
{
    protected Motor motor;

    [SerializeField] protected MotorConfigurationPanel.GizmoState gizmoState;

    [SerializeField] protected TransitionableObject selectionTransition;
    [SerializeField] protected JalveVioButton testButton;
    [SerializeField] protected StudioIntInputField signalInput;
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private StudioFloatInputField movementInput;
    [SerializeField] private Transform knobParent;

    /// <summary>
    /// Holds the value as the field shows it, so for a stepper's minimum it is the negated motor
    /// value; on focus end it is compared with the motor and written back.
    /// </summary>
    protected int cachedSignal;

    /// <summary>
    /// Created from the motor at each focus start, then captured and registered with undo at focus
    /// end, so the edit between them is recorded as one command state.
    /// </summary>
    protected MotorSignalsChangedCommandState signalCommandState;

    protected MotorConfigurationPanel panel;

    public virtual void Configure(Motor motor, MotorConfigurationPanel panel)
    {
        this.panel = panel;
        this.motor = motor;
        // Registration lets HandleEvent receive signal-change events; Clear and OnDestroy
        // unregister.
        EventsManager.Instance.RegisterResponder(this);

        if (signalInput != null)
        {
            if (gizmoState == MotorConfigurationPanel.GizmoState.Min)
            {
                cachedSignal = motor.GetMinSignal();
                // The stepper minimum is shown negated. For example, a minimum of -200 steps
                // appears as 200; the field's getter and setter below apply the same sign flip.
                if (motor is Stepper)
                {
                    cachedSignal *= -1;
                }
            }
            else if (gizmoState == MotorConfigurationPanel.GizmoState.Max)
            {
                cachedSignal = motor.GetMaxSignal();
            }
            else if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
            {
                cachedSignal = motor.GetHomeSignal();
            }

            // The getter reads the motor live for display. The setter only stores the typed value
            // in cachedSignal and refreshes the test button, so the motor is not changed until
            // focus ends. The last two callbacks do nothing.
            signalInput.Configure(
                   () =>
                   {
                       switch (gizmoState)
                       {
                           case MotorConfigurationPanel.GizmoState.Min:
                               if (motor is Stepper)
                               {
                                   return motor.GetMinSignal() * -1;
                               }
                               else
                               {
                                   return motor.GetMinSignal();
                               }
                           case MotorConfigurationPanel.GizmoState.Max:
                               return motor.GetMaxSignal();
                           case MotorConfigurationPanel.GizmoState.Home:
                               return motor.GetHomeSignal();
                           default:
                               return 0;
                       }
                   }, (val) =>
                   {
                       if (motor is Stepper && gizmoState == MotorConfigurationPanel.GizmoState.Min)
                       {
                           val = val * -1;
                       }

                       cachedSignal = val;
                       UpdateTestButtonState();
                   }, () => { return null; }, (cs, val) => { });

            // Focusing the field also makes this gizmo the active one in the panel and snapshots
            // the motor for undo.
            signalInput.OnFocusStart += () =>
            {
                HandleClick();
                signalCommandState = new MotorSignalsChangedCommandState(motor);
            };

            signalInput.OnFocusEnd += () =>
            {
                // A canceled edit leaves the motor untouched and registers no undo state.
                if (signalInput.inputField.wasCanceled)
                {
                    return;
                }
                // The motor is written only when the value differs. cachedSignal is then reread
                // from the motor and negated again for a stepper minimum, so it matches what the
                // setter actually stored.
                if (gizmoState == MotorConfigurationPanel.GizmoState.Min)
                {
                    if (motor.GetMinSignal() != cachedSignal)
                    {
                        SetMotorOffset(cachedSignal);
                        cachedSignal = motor.GetMinSignal();
                        if (motor is Stepper)
                        {
                            cachedSignal *= -1;
                        }
                    }
                }
                else if (gizmoState == MotorConfigurationPanel.GizmoState.Max)
                {
                    if (motor.GetMaxSignal() != cachedSignal)
                    {
                        SetMotorOffset(cachedSignal);
                        cachedSignal = motor.GetMaxSignal();
                    }
                }
                else if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
                {
                    if (motor.GetHomeSignal() != cachedSignal)
                    {
                        SetMotorOffset(cachedSignal);
                        cachedSignal = motor.GetHomeSignal();
                    }
                    // The knob angle maps home's position between min and max onto 90 to -90
                    // degrees about z. For example, min 1000, max 2000 and home 1500 give 0.5 and
                    // an angle of 0.
                    if (knobParent != null)
                    {
                        var euler = knobParent.transform.localRotation.eulerAngles;
                        euler.z = Mathf.Lerp(90, -90, Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()));
                        knobParent.transform.localRotation = Quaternion.Euler(euler);
                    }
                }

                UpdateTestButtonState();

                // Undo is registered on every focus end that was not canceled, even when the value
                // did not change.
                signalCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(signalCommandState);
            };
        }
        if (titleText != null)
        {
            // The label shows the gizmo's fraction of the range: 0.0 for min, 1.0 for max, and for
            // home the InverseLerp fraction with two decimals, such as 0.50.
            string labelValueString = "0.0";
            if (gizmoState == MotorConfigurationPanel.GizmoState.Max)
            {
                labelValueString = "1.0";
            }
            else if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
            {
                labelValueString = Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()).ToString("f2");
            }
            titleText.text = motor.GetSignalDescription() + " at \r\n<sprite name=\"knob\"> <b><u>" + labelValueString + "</U>:";
        }

        if (signalInput != null)
        {
            // The field shows its value in the {0} slot, followed by the motor's signal
            // description.
            signalInput.overrideString = "{0} " + motor.GetSignalDescription();
        }

        if (movementInput != null)
        {
            // The movement field edits home as a 0 to 1 fraction of the range. Only servos and
            // custom motors are written, using a rounded Lerp from min to max; for example, min
            // 1000, max 2000 and 0.25 give a home value of 1250. Unlike the signal field, the
            // motor is written in the setter, not in the focus-end handler.
            movementInput.Configure(
                        () =>
                        {
                            return Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal());
                        }, (val) =>
                        {
                            if (motor is Servo)
                            {
                                Servo servo = motor as Servo;
                                servo.HomePWM = Mathf.RoundToInt(Mathf.Lerp(servo.MinimumPWM, servo.MaximumPWM, val));
                            }
                            else if (motor is CustomMotor)
                            {
                                CustomMotor customMotor = motor as CustomMotor;
                                customMotor.HomeSignal = Mathf.RoundToInt(Mathf.Lerp(customMotor.MinimumSignal, customMotor.MaximumSignal, val));
                            }
                            UpdateTestButtonState();
                        }, () => { return null; }, (cs, val) => { });

            movementInput.OnFocusStart += () =>
            {
                HandleClick();
                signalCommandState = new MotorSignalsChangedCommandState(motor);
            };

            // There is no cancel check here, so the undo state is captured and registered on every
            // focus end.
            movementInput.OnFocusEnd += () =>
            {
                UpdateTestButtonState();

                signalCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(signalCommandState);

                if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
                {
                    if (knobParent != null)
                    {
                        var euler = knobParent.transform.localRotation.eulerAngles;
                        euler.z = Mathf.Lerp(90, -90, Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()));
                        knobParent.transform.localRotation = Quaternion.Euler(euler);
                    }
                }
            };
        }
    }

    /// <summary>
    /// Unregisters from events and sets the focus handlers to null, so a later Configure does not
    /// add a second copy of each handler to the same fields. Without a signal field it stops after
    /// unregistering.
    /// </summary>
    public virtual void Clear()
    {
        EventsManager.Instance.RegisterResponder(this, false);
        if (signalInput == null)
        {
            return;
        }

        signalInput.OnFocusStart = null;
        signalInput.OnFocusEnd = null;

        if (movementInput != null)
        {
            movementInput.OnFocusStart = null;
            movementInput.OnFocusEnd = null;
        }
    }

    /// <summary>
    /// Unregisters on destroy unless the events manager is already gone.
    /// </summary>
    public virtual void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void SetActive()
    {
        // Show and Hide run only when the shown state would change.
        if (!selectionTransition.IsShown())
        {
            selectionTransition.Show();
        }
    }

    public void SetInactive()
    {
        if (selectionTransition.IsShown())
        {
            selectionTransition.IgnoreNextSetInactive();
            selectionTransition.Hide();
        }
    }

    public void HandleClick()
    {
        panel.SetGizmoActive(gizmoState);
    }

    public void HandleTest()
    {
        panel.TestMovement(gizmoState);
    }

    public virtual void HandleEvent(BaseEvent baseEvent)
    {
        // Undo stack changes are accepted but ignored. A signal change updates only the home
        // gizmo's label and knob, because its fraction depends on all three signals.
        if (baseEvent is UIEvent_UndoStackChanged)
        {
        }
        else if (baseEvent is UIEvent_MotorSignalChanged)
        {
            if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
            {
                if (titleText != null)
                {
                    titleText.text = motor.GetSignalDescription() + " at \r\n<sprite name=\"knob\"> <b><u>" + Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()).ToString("f2") + "</U>:";
                }
                if (knobParent != null)
                {
                    var euler = knobParent.transform.localRotation.eulerAngles;
                    euler.z = Mathf.Lerp(90, -90, Mathf.InverseLerp(motor.GetMinSignal(), motor.GetMaxSignal(), motor.GetHomeSignal()));
                    knobParent.transform.localRotation = Quaternion.Euler(euler);
                }
            }
        }
    }

    public virtual void UpdateTestButtonState()
    {
        if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
        {
            // The button is enabled only when this gizmo's signal differs from the panel's last
            // tested signal. A null lastTestedSignal compares as unequal, so every button is
            // enabled before the first test.
            testButton.desiredInteractableState = motor.GetHomeSignal() != panel.lastTestedSignal;
        }
        else if (gizmoState == MotorConfigurationPanel.GizmoState.Min)
        {
            testButton.desiredInteractableState = motor.GetMinSignal() != panel.lastTestedSignal;
        }
        else
        {
            testButton.desiredInteractableState = motor.GetMaxSignal() != panel.lastTestedSignal;
        }
    }

    /// <summary>
    /// Writes the value to whichever signal this gizmo edits, then broadcasts the change so
    /// registered gizmos, including the home one, can refresh.
    /// </summary>
    protected void SetMotorOffset(int offset)
    {
        if (gizmoState == MotorConfigurationPanel.GizmoState.Min)
        {
            motor.SetMinSignal(offset);
        }
        else if (gizmoState == MotorConfigurationPanel.GizmoState.Max)
        {
            motor.SetMaxSignal(offset);
        }
        else if (gizmoState == MotorConfigurationPanel.GizmoState.Home)
        {
            motor.SetHomeSignal(offset);
        }
        EventsManager.Instance.SendEvent(new UIEvent_MotorSignalChanged(motor));
    }
}
