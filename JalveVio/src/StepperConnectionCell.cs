/*
 * Edits a stepper motor's hardware connection settings, with three connection types: step and
 * direction pins, four separate pins, or an I2C address plus a pin. SetView reads the stepper's
 * serialized hardware configuration, shows the matching panel and binds its fields, and
 * ChangeConnectionType swaps in a fresh configuration of the chosen type. Each edit follows the
 * same order. A MotorHardwareConfigurationChangedCommandState is made before the change, the
 * configuration is changed, live mode is turned off, and then the state is captured and registered
 * for undo. Undo and redo of these commands clear and rebuild the view.
 */
using System;
using System.Globalization;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class StepperConnectionCell : BaseMenu
{
    public TMP_Dropdown connectionTypeDropdown;
    public GameObject pinParent;
    public GameObject stepDirParent;
    public GameObject i2cParent;
    public StudioIntInputField pinAPos;
    public StudioIntInputField pinANeg;
    public StudioIntInputField pinBPos;
    public StudioIntInputField pinBNeg;
    public StudioIntInputField pinStep;
    public StudioIntInputField pinDir;
    public TMP_Dropdown clockwiseIsLow;
    public StudioStringInputField addressI2C;
    public StudioIntInputField pinI2C;

    /// <summary>
    /// The part being edited, set by Configure through a cast to Stepper and read by every handler.
    /// </summary>
    Stepper stepper;
    /// <summary>
    /// Shared by all handlers: whichever field or dropdown last started an edit replaces it, then
    /// captures and registers it.
    /// </summary>
    MotorHardwareConfigurationChangedCommandState configCommandState;

    /// <summary>
    /// The stepper must be assigned before SetView, which reads its configuration.
    /// </summary>
    public void Configure(Part part)
    {
        stepper = part as Stepper;
        base.Configure();
        SetView();
    }


    /// <summary>
    /// Dropdown indices are 0 for step/dir, 1 for pin and 2 for I2C; SetValueWithoutNotify moves
    /// the dropdown without calling ChangeConnectionType again. A configuration of any other type
    /// leaves every panel and the dropdown untouched.
    /// </summary>
    void SetView()
    {
        if (stepper.serializedMotorHardwareConfiguration is SerializedPinStepperHardwareConfiguration)
        {
            pinParent.SetActive(true);
            stepDirParent.SetActive(false);
            i2cParent.SetActive(false);
            ConfigPinStepper();
            connectionTypeDropdown.SetValueWithoutNotify(1);
        }
        else if (stepper.serializedMotorHardwareConfiguration is SerializedStepDirStepperHardwareConfiguration)
        {
            pinParent.SetActive(false);
            stepDirParent.SetActive(true);
            i2cParent.SetActive(false);
            ConfigStepDirStepper();
            connectionTypeDropdown.SetValueWithoutNotify(0);
        }
        else if (stepper.serializedMotorHardwareConfiguration is SerializedI2CStepperHardwareConfiguration)
        {
            pinParent.SetActive(false);
            stepDirParent.SetActive(false);
            i2cParent.SetActive(true);
            ConfigI2CStepper();
            connectionTypeDropdown.SetValueWithoutNotify(2);
        }

    }

    /// <summary>
    /// Called with the dropdown index. Choosing the type already in use does nothing, because
    /// serializedconfig stays null and the whole apply block is skipped.
    /// </summary>
    public void ChangeConnectionType(int type)
    {
        SerializedStepperHardwareConfiguration serializedconfig = null;
        switch (type)
        {
            // Any index outside 0 to 2 also leaves serializedconfig null and the configuration
            // unchanged.
            default:
                break;

            case 0: //steps and direction
                if (!(stepper.serializedMotorHardwareConfiguration is SerializedStepDirStepperHardwareConfiguration))
                {
                    // Made before the configuration is replaced so it records the old type and
                    // pins.
                    configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, true);
                    pinParent.SetActive(false);
                    i2cParent.SetActive(false);
                    // Clears every field so text typed for the old type does not linger when the
                    // new panel is bound.
                    ClearAll();
                    // A new step/dir configuration starts with step pin 0, direction pin 1 and
                    // clockwise low.
                    serializedconfig = new SerializedStepDirStepperHardwareConfiguration();
                    (serializedconfig as SerializedStepDirStepperHardwareConfiguration).StepPin = 0;
                    (serializedconfig as SerializedStepDirStepperHardwareConfiguration).DirPin = 1;
                    (serializedconfig as SerializedStepDirStepperHardwareConfiguration).ClockwiseIsLow = true;
                }
                break;

            case 1: //a,a!,b,b!
                if (!(stepper.serializedMotorHardwareConfiguration is SerializedPinStepperHardwareConfiguration))
                {
                    configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, true);
                    stepDirParent.SetActive(false);
                    i2cParent.SetActive(false);
                    ClearAll();
                    // The four pins default to 0, 1, 2 and 3 in order.
                    serializedconfig = new SerializedPinStepperHardwareConfiguration();
                    (serializedconfig as SerializedPinStepperHardwareConfiguration).Pin0 = 0;
                    (serializedconfig as SerializedPinStepperHardwareConfiguration).Pin1 = 1;
                    (serializedconfig as SerializedPinStepperHardwareConfiguration).Pin2 = 2;
                    (serializedconfig as SerializedPinStepperHardwareConfiguration).Pin3 = 3;
                }
                break;

            case 2: //I2C
                if (!(stepper.serializedMotorHardwareConfiguration is SerializedI2CStepperHardwareConfiguration))
                {
                    configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, true);
                    pinParent.SetActive(false);
                    stepDirParent.SetActive(false);
                    ClearAll();
                    // I2C defaults are fixed here; the address is stored as an int and shown in
                    // hex by ConfigI2CStepper.
                    serializedconfig = new SerializedI2CStepperHardwareConfiguration();
                    (serializedconfig as SerializedI2CStepperHardwareConfiguration).I2CAddress = 0x60;
                    (serializedconfig as SerializedI2CStepperHardwareConfiguration).Pin = 1;
                }
                break;
        }

        if (serializedconfig != null)
        {
            // Step limits and max speed are copied from the old configuration so only the
            // connection changes; a MaxClockSteps of 2000 is still 2000 after switching from
            // step/dir to pins.
            serializedconfig.MaxClockSteps = (stepper.serializedMotorHardwareConfiguration as SerializedStepperHardwareConfiguration).MaxClockSteps;
            serializedconfig.MaxCounterSteps = (stepper.serializedMotorHardwareConfiguration as SerializedStepperHardwareConfiguration).MaxCounterSteps;
            serializedconfig.MaxSpeed = stepper.serializedMotorHardwareConfiguration.MaxSpeed;

            stepper.serializedMotorHardwareConfiguration = serializedconfig;
            // SetLive(false) runs whether or not the stepper was live, so the event always reports
            // it off.
            stepper.SetLive(false);
            EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));

            // The new panel is shown and bound only after the configuration is swapped, so its
            // getters cast to the new type.
            switch (type)
            {
                default:
                    break;

                case 0:
                    stepDirParent.SetActive(true);
                    ConfigStepDirStepper();
                    break;

                case 1:
                    pinParent.SetActive(true);
                    ConfigPinStepper();
                    break;

                case 2:
                    i2cParent.SetActive(true);
                    ConfigI2CStepper();
                    break;
            }

            // Capture is called after the swap and the panel binding are complete, the same order
            // every edit in this cell follows.
            configCommandState.Capture();
            StudioUndo.Instance.RegisterCommandState(configCommandState);
        }

    }

    /// <summary>
    /// Dropdown value 0 means clockwise is low and 1 means high. A command is registered only when
    /// the chosen value differs from the stored one, so picking the current entry again adds no
    /// undo step. Expects the step/dir configuration to be current.
    /// </summary>
    public void ChangeClockwiseSignalOnStepDir(int val)
    {
        SerializedStepDirStepperHardwareConfiguration serilizedStepDir = stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration;
        if (val == 0 && !serilizedStepDir.ClockwiseIsLow)
        {
            // Created before ClockwiseIsLow flips and captured after, as in the other edits.
            configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, false);
            serilizedStepDir.ClockwiseIsLow = true;
            configCommandState.Capture();
            StudioUndo.Instance.RegisterCommandState(configCommandState);
        }
        else if (val == 1 && serilizedStepDir.ClockwiseIsLow)
        {
            configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, false);
            serilizedStepDir.ClockwiseIsLow = false;
            configCommandState.Capture();
            StudioUndo.Instance.RegisterCommandState(configCommandState);
        }
    }

    /// <summary>
    /// Binds the step and direction fields. Each field has a local holder that previews write to;
    /// the configuration changes only at focus end.
    /// </summary>
    void ConfigStepDirStepper()
    {
        int holderValueStep = 0;
        // Previews above 255 are clamped, so typing 300 stores 255. The getter reads the
        // configuration, not the holder.
        pinStep.Configure(
            getInt: () => { return (stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).StepPin; },
            setPreviewInt: (int i) => { holderValueStep = i; if (holderValueStep > 255) { holderValueStep = 255; } },
            getStateToUndo: () => { return null; },
            applyUndoValueToInputOrEvent: (command, i) => { });

        // A fresh command state on each focus records the configuration before this field's edit.
        pinStep.OnFocusStart += () => { configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, true); };
        pinStep.OnFocusEnd += () =>
        {
            // A canceled edit registers nothing and leaves the configuration as it was.
            if (pinStep.inputField.wasCanceled) return;
            SerializedStepDirStepperHardwareConfiguration serilizedStepDir = stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration;
            if (serilizedStepDir.StepPin != holderValueStep)
            {
                // wasLive lets the first event fire only when SetLive(false) turned live mode off;
                // the later event with false is sent either way.
                bool wasLive = stepper.live;
                serilizedStepDir.StepPin = holderValueStep;
                stepper.SetLive(false);
                if(wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }
                // Captured after the pin is written so the command state is taken with the new
                // value in place.
                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
            }
        };

        int holderValueDir = 0;
        pinDir.Configure(
            getInt: () => { return (stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).DirPin; },
            setPreviewInt: (int i) => { holderValueDir = i; if (holderValueDir > 255) { holderValueDir = 255; } },
            getStateToUndo: () => { return null; },
            applyUndoValueToInputOrEvent: (command, i) => { });

        pinDir.OnFocusStart += () => { configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, true); };
        pinDir.OnFocusEnd += () =>
        {
            if (pinDir.inputField.wasCanceled) return;
            SerializedStepDirStepperHardwareConfiguration serilizedStepDir = stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration;
            if (serilizedStepDir.DirPin != holderValueDir)
            {
                bool wasLive = stepper.live;
                serilizedStepDir.DirPin = holderValueDir;
                stepper.SetLive(false);
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }
                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
            }
        };

        // Maps ClockwiseIsLow true to entry 0 and false to entry 1, matching
        // ChangeClockwiseSignalOnStepDir.
        clockwiseIsLow.SetValueWithoutNotify((stepper.serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).ClockwiseIsLow ? 0 : 1);
    }

    /// <summary>
    /// Binds the four pin fields to Pin0 through Pin3, in the order A positive, A negative, B
    /// positive, B negative. Each uses the same holder, clamp and focus-end steps as the step/dir
    /// fields.
    /// </summary>
    void ConfigPinStepper()
    {
        int holderValuePinAPos = 0;
        pinAPos.Configure(
            getInt: () => { return (stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration).Pin0; },
            setPreviewInt: (int i) => { holderValuePinAPos = i; if (holderValuePinAPos > 255) { holderValuePinAPos = 255; } },
            getStateToUndo: () => { return null; },
            applyUndoValueToInputOrEvent: (command, i) => { });

        // Each pin field replaces the shared command state when it gains focus, so the field being
        // edited is the one that registers it.
        pinAPos.OnFocusStart += () => { configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, true); };
        pinAPos.OnFocusEnd += () =>
        {
            if (pinAPos.inputField.wasCanceled) return;
            SerializedPinStepperHardwareConfiguration serilizedPin = stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration;
            // Equal values skip the whole block, so leaving a field unchanged adds no undo step
            // and keeps live mode.
            if (serilizedPin.Pin0 != holderValuePinAPos)
            {
                bool wasLive = stepper.live;
                serilizedPin.Pin0 = holderValuePinAPos;
                stepper.SetLive(false);
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }
                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
            }
        };

        int holderValuePinANeg = 0;
        pinANeg.Configure(
            getInt: () => { return (stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration).Pin1; },
            setPreviewInt: (int i) => { holderValuePinANeg = i; if (holderValuePinANeg > 255) { holderValuePinANeg = 255; } },
            getStateToUndo: () => { return null; },
            applyUndoValueToInputOrEvent: (command, i) => { });

        pinANeg.OnFocusStart += () => { configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, true); };
        pinANeg.OnFocusEnd += () =>
        {
            if (pinANeg.inputField.wasCanceled) return;
            SerializedPinStepperHardwareConfiguration serilizedPin = stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration;
            if (serilizedPin.Pin1 != holderValuePinANeg)
            {
                bool wasLive = stepper.live;
                serilizedPin.Pin1 = holderValuePinANeg;
                stepper.SetLive(false);
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }
                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
            }
        };

        int holderValuePinBPos = 0;
        pinBPos.Configure(
            getInt: () => { return (stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration).Pin2; },
            setPreviewInt: (int i) => { holderValuePinBPos = i; if (holderValuePinBPos > 255) { holderValuePinBPos = 255; } },
            getStateToUndo: () => { return null; },
            applyUndoValueToInputOrEvent: (command, i) => { });

        pinBPos.OnFocusStart += () => { configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, true); };
        pinBPos.OnFocusEnd += () =>
        {
            if (pinBPos.inputField.wasCanceled) return;
            SerializedPinStepperHardwareConfiguration serilizedPin = stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration;
            if (serilizedPin.Pin2 != holderValuePinBPos)
            {
                bool wasLive = stepper.live;
                serilizedPin.Pin2 = holderValuePinBPos;
                stepper.SetLive(false);
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }
                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
            }
        };

        int holderValuePinBNeg = 0;
        pinBNeg.Configure(
            getInt: () => { return (stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration).Pin3; },
            setPreviewInt: (int i) => { holderValuePinBNeg = i; if (holderValuePinBNeg > 255) { holderValuePinBNeg = 255; } },
            getStateToUndo: () => { return null; },
            applyUndoValueToInputOrEvent: (command, i) => { });

        pinBNeg.OnFocusStart += () => { configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, true); };
        pinBNeg.OnFocusEnd += () =>
        {
            if (pinBNeg.inputField.wasCanceled) return;
            SerializedPinStepperHardwareConfiguration serilizedPin = stepper.serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration;
            if (serilizedPin.Pin3 != holderValuePinBNeg)
            {
                bool wasLive = stepper.live;
                serilizedPin.Pin3 = holderValuePinBNeg;
                stepper.SetLive(false);
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }
                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
            }
        };
    }

    /// <summary>
    /// Binds the I2C pin and address fields. The pin field displays stepper.pins[0] but compares
    /// against and writes the configuration's Pin.
    /// </summary>
    void ConfigI2CStepper()
    {
        // The pin field and the address field each write to their own holder value.
        int holderValue = 0;
        int holderValueAddress = 0;
        pinI2C.Configure(
            getInt: () => { return stepper.pins[0]; },
            setPreviewInt: (int i) => { holderValue = i; if (holderValue > 255) { holderValue = 255; } },
            getStateToUndo: () => { return null; },
            applyUndoValueToInputOrEvent: (command, i) => { });

        pinI2C.OnFocusStart += () => { configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, true); };
        pinI2C.OnFocusEnd += () =>
        {
            // A canceled pin edit returns before any change or undo registration.
            if (pinI2C.inputField.wasCanceled) return;
            SerializedI2CStepperHardwareConfiguration serilizedPin = stepper.serializedMotorHardwareConfiguration as SerializedI2CStepperHardwareConfiguration;
            if (serilizedPin.Pin != holderValue)
            {
                bool wasLive = stepper.live;
                serilizedPin.Pin = holderValue;
                stepper.SetLive(false);
                // In the I2C handlers the false event is sent before the wasLive check, so a
                // stepper that was live gets two events in a row.
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }
                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
            }
        };

        // Shown as 0x plus uppercase hex, so 31 reads 0x1F. Previews try decimal first, then base
        // 16: "31", "1F" and "0x1F" all give 31, since Convert.ToInt32 accepts the 0x prefix,
        // while "10" is read as decimal 10. Text that parses neither way is caught and leaves the
        // holder unchanged, and results above 255 are clamped to 255.
        addressI2C.Configure(
            getString: () => { return "0x" + (stepper.serializedMotorHardwareConfiguration as SerializedI2CStepperHardwareConfiguration).I2CAddress.ToString("X", CultureInfo.InvariantCulture); },
            setPreviewString: (s) => { int a = 0; if (int.TryParse(s, out a)) { holderValueAddress = a; if (holderValueAddress > 255) { holderValueAddress = 255; } } else { try { int b = Convert.ToInt32(s, 16); holderValueAddress = b; if (holderValueAddress > 255) { holderValueAddress = 255; } } catch { } } },
            getStateToUndo: () => { return null; },
            applyUndoValueToInputOrEvent: (command, s) => { });

        addressI2C.OnFocusStart += () => { configCommandState = new MotorHardwareConfigurationChangedCommandState(stepper, true); };
        addressI2C.OnFocusEnd += () =>
        {
            if (addressI2C.inputField.wasCanceled) return;
            SerializedI2CStepperHardwareConfiguration serilizedI2C = stepper.serializedMotorHardwareConfiguration as SerializedI2CStepperHardwareConfiguration;
            // Compared against the holder, which only a successful parse updates.
            if (serilizedI2C.I2CAddress != holderValueAddress)
            {
                bool wasLive = stepper.live;
                // Writing the address turns live mode off, as any connection change does.
                serilizedI2C.I2CAddress = holderValueAddress;
                stepper.SetLive(false);
                EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, false));
                if (wasLive && !stepper.live)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(stepper, stepper.live));
                }
                configCommandState.Capture();
                StudioUndo.Instance.RegisterCommandState(configCommandState);
            }
        };
    }

    /// <summary>
    /// Clears every field of all three panels before another panel is bound.
    /// </summary>
    void ClearAll()
    {
        ClearI2C();
        ClearPin();
        ClearStepDir();
    }


    void ClearI2C()
    {
        pinI2C.Clear();
        addressI2C.Clear();
    }


    void ClearPin()
    {
        pinAPos.Clear();
        pinANeg.Clear();
        pinBPos.Clear();
        pinBNeg.Clear();
    }


    void ClearStepDir()
    {
        pinStep.Clear();
        pinDir.Clear();
    }



    /// <summary>
    /// Undo and redo restore the whole hardware configuration, possibly of another type, so the
    /// panels are rebuilt from it. Register is skipped because the edit that registered already
    /// left the view current.
    /// </summary>
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        if (baseEvent is UIEvent_UndoStackChanged undoEvent)
        {
            if (StudioUndo.CommandStateIsOrContainsType<MotorHardwareConfigurationChangedCommandState>(undoEvent.commandState) && undoEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
            {
                // ClearAll runs first so text from the previous panel is gone before SetView binds
                // the current one.
                ClearAll();
                SetView();
            }
        }
    }
}
