/*
 * Models a stepper motor whose signal is a step count between a counterclockwise limit and a
 * clockwise limit, both stored in the serialized hardware configuration. The limit setters clamp
 * values and push a new configuration to a running serial effector. Configuration generation picks
 * the runtime type from the serialized configuration's concrete type. It passes in a callback that
 * turns the driver's normalized target into a step count. Going live replaces any existing serial
 * effector with a stepper added to the controller and started.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;

public class Stepper : Motor
{
    #region custom serialzed fields

    [JsonIgnore] public int MaxCounterClockwise { get { return (serializedMotorHardwareConfiguration as SerializedStepperHardwareConfiguration).MaxCounterSteps; } 
    // The clamps apply in order: positive becomes 0, a value that would leave both limits at 0
    // becomes -1, and anything below -32768 is raised to it. Example: setting 5 while MaxClockwise
    // is 0 gives 0, then -1.
    set {
            if (value > 0)
                value = 0;
            if (value == 0 && MaxClockwise == 0)
                value = -1;
            if (value < Int16.MinValue)
                value = Int16.MinValue;
            (serializedMotorHardwareConfiguration as SerializedStepperHardwareConfiguration).MaxCounterSteps = value;
            RefreshSerialHardwareConfiguration();
        }
    }
    [JsonIgnore] public int MaxClockwise { get { return (serializedMotorHardwareConfiguration as SerializedStepperHardwareConfiguration).MaxClockSteps; } 
    // Negative becomes 0, both limits at 0 forces 1, and anything above 32768 is capped. Example:
    // setting -3 while MaxCounterClockwise is 0 gives 0, then 1.
    set {
            if (value < 0)
                value = 0;
            if (value == 0 && MaxCounterClockwise == 0)
                value = 1;
            if (value > 32768)
                value = 32768;
            (serializedMotorHardwareConfiguration as SerializedStepperHardwareConfiguration).MaxClockSteps = value;
            RefreshSerialHardwareConfiguration();
        }
    }


    #endregion

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        // The configuration is set before base.InitAsNew, so it exists when registration runs. The
        // defaults are range -100 to 100, speed 400, step pin 0 and direction pin 1, written
        // directly without the clamps.
        serializedMotorHardwareConfiguration = new SerializedStepDirStepperHardwareConfiguration();
        serializedMotorHardwareConfiguration.MaxSpeed = 400;
        (serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).MaxCounterSteps = -100;
        (serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).MaxClockSteps = 100;
        (serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).StepPin = 0;
        (serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).DirPin = 1;

        hornRange = 360;
        hornClockwise = true;
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        // The view component is added before base.AttachView. An empty name gets a default.
        partView = instantiatedView.AddComponent<StepperView>();
        if (Name == string.Empty)
            Name = "Stepper Motor";

        base.AttachView(instantiatedView, arguments);
    }

    /// <summary>
    /// Gives the width of the step range. For example, -100 to 100 gives 200.
    /// </summary>
    public override float GetSignalSizeDelta()
    {
        return MaxClockwise - MaxCounterClockwise;
    }

    public override Part CreateDuplicate()
    {
        return new Stepper();
    }

    /// <summary>
    /// Any existing effector is destroyed first, so the part keeps one effector on its controller.
    /// The new one is started only after the controller adds it.
    /// </summary>
    public override void CreateSerialEffector()
    {
        if (serialEffector != null)
            DestroyCurrentSerialEffector();
        serialEffector = serialController.AddStepper(GenerateSerialHardwareConfiguration() as StepperHardwareConfiguration);
        serialEffector.Start();
    }

    public override string GetEffectorStatusDescription()
    {
        switch (GetEffectorStatus())
        {
            case EffectorStatus.EffectorNotLive:
                return "This stepper is not live.";
            case EffectorStatus.DriverNotLive:
                return "This stepper's driver \"" + serialController.Name + "\" is not live.";
            case EffectorStatus.LiveAndDesynced:
                return "This stepper needs to be syncronized.";
            case EffectorStatus.LiveAndSynced:
                return "This stepper is live and synchronized.";
        }
        // MasterNotLive and any other status fall through to the base description.
        return base.GetEffectorStatusDescription();
    }

    public override string GetSignalDescription()
    {
        return "Steps";
    }

    public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        // The callback is evaluated lazily, reading the limits and the driver's target when
        // invoked. Example: limits -100 and 100 with targetMovement 0.75 give Lerp -100 + 200 ×
        // 0.75 = 50. Mathf.Lerp clamps t to [0,1], so 1.2 gives 100.
        Func<int> getTargetSignal = () => { MovementDriverTarget target = animatableDriver.GetCurrentTarget() as MovementDriverTarget; return Mathf.RoundToInt(Mathf.Lerp(MaxCounterClockwise, MaxClockwise, target.targetMovement)); };
        // A supplied override target is used instead of the driver's current target.
        if (overrideStartingTarget != null)
            getTargetSignal = () => { MovementDriverTarget target = overrideStartingTarget as MovementDriverTarget; return Mathf.RoundToInt(Mathf.Lerp(MaxCounterClockwise, MaxClockwise, target.targetMovement)); };

        if (serializedMotorHardwareConfiguration is SerializedPinStepperHardwareConfiguration)
        {
            int pin0 = (serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration).Pin0;
            int pin1 = (serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration).Pin1;
            int pin2 = (serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration).Pin2;
            int pin3 = (serializedMotorHardwareConfiguration as SerializedPinStepperHardwareConfiguration).Pin3;
            return new PinStepperHardwareConfiguration(pin0, pin1, pin2, pin3, MaxCounterClockwise, MaxClockwise, MaxSpeed, getTargetSignal);
        }
        else if (serializedMotorHardwareConfiguration is SerializedStepDirStepperHardwareConfiguration)
        {
            int stepPin = (serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).StepPin;
            int dirPin = (serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).DirPin;
            bool clockwiseIsLow = (serializedMotorHardwareConfiguration as SerializedStepDirStepperHardwareConfiguration).ClockwiseIsLow;
            return new StepDirStepperHardwareConfiguration(stepPin, dirPin, clockwiseIsLow, MaxCounterClockwise, MaxClockwise, MaxSpeed, getTargetSignal);
        }
        else if (serializedMotorHardwareConfiguration is SerializedI2CStepperHardwareConfiguration)
        {
            int pin = (serializedMotorHardwareConfiguration as SerializedI2CStepperHardwareConfiguration).Pin;
            // A missing I2C address becomes 0 through GetValueOrDefault.
            int i2cAddress = (serializedMotorHardwareConfiguration as SerializedI2CStepperHardwareConfiguration).GetI2CAddress().GetValueOrDefault();
            return new I2CStepperHardwareConfiguration(pin, i2cAddress, MaxCounterClockwise, MaxClockwise, MaxSpeed, getTargetSignal);
        }
        // Any other serialized configuration type yields null.
        return null;
    }

    #region interface overrides

    /// <summary>
    /// Steppers report that they are not always synchronized.
    /// </summary>
    protected override bool AlwaysSynchronized()
    {
        return false;
    }
    public override void SetSynchronized(bool synchronized)
    {
        base.SetSynchronized(synchronized);
    }
    /// <summary>
    /// The min and max signals map to the step limits, so setting them goes through the clamping
    /// setters.
    /// </summary>
    public override int GetMinSignal()
    {
        return MaxCounterClockwise;
    }
    public override void SetMinSignal(int signal)
    {
        MaxCounterClockwise = signal;
    }
    public override int GetMaxSignal()
    {
        return MaxClockwise;
    }
    public override void SetMaxSignal(int signal)
    {
        MaxClockwise = signal;
    }
    /// <summary>
    /// Home is fixed at step 0, which the setters keep within the range. Setting it only logs an
    /// error and ignores the value.
    /// </summary>
    public override int GetHomeSignal()
    {
        return 0;
    }
    public override void SetHomeSignal(int signal)
    {
        Debug.LogError("Cannot set stepper home signal");
    }
    #endregion
}
