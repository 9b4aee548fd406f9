/*
 * A stepper driven by a step pin and a direction pin, with a flag for which direction level means
 * clockwise. Limits, speed and the start-offset callback go to the base configuration.
 */
using System;
using UnityEngine;
using BotTangoSerial;
using Command = BotTangoSerial.Command;

public class StepDirStepperHardwareConfiguration : StepperHardwareConfiguration
{
    public readonly int StepPin;
    public readonly int DirPin;
    public readonly bool ClockwiseIsLow;

    public StepDirStepperHardwareConfiguration(int stepPin, int dirPin, bool clockwiseIsLow, int maxCounterSteps, int maxClockSteps, int maxSpeed, Func<int> StartStepOffset) :
        base(maxCounterSteps, maxClockSteps, maxSpeed, StartStepOffset)
    {
        this.StepPin = stepPin;
        this.DirPin = dirPin;
        this.ClockwiseIsLow = clockwiseIsLow;
    }

    public override BotTangoSerial.Command GetRegisterCommand(SerialController controller)
    {
        // ClockwiseIsLow is passed through so the receiving side knows which level of the
        // direction pin means clockwise. StartStepOffset is read now.
        return new Command.RegisterStepDirStepper(controller, StepPin, DirPin, ClockwiseIsLow, MaxCounterSteps, MaxClockSteps, MaxSpeed, StartStepOffset());
    }

    public override string GetDescription()
    {
        // The description lists both pins, but the identifier uses only the step pin.
        return "Step Dir Stepper. step "+StepPin.ToString() + " dir "+DirPin.ToString();
    }

    public override string GetIdentifier()
    {
        // The step pin alone forms the identifier, so two configurations sharing a step pin but
        // not a direction pin collide.
        return StepPin.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
