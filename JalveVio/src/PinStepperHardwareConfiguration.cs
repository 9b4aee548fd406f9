/*
 * A four-pin stepper. Step limits, speed and a start-offset callback go to the base configuration,
 * and the class supplies the registration command, description and identifier.
 */
using System;
using UnityEngine;
using BotTangoSerial;

public class PinStepperHardwareConfiguration : StepperHardwareConfiguration
{
    public readonly int Pin0;
    public readonly int Pin1;
    public readonly int Pin2;
    public readonly int Pin3;

    public PinStepperHardwareConfiguration(int pin0, int pin1, int pin2, int pin3, int maxCounterSteps, int maxClockSteps, int maxSpeed, Func<int> StartStepOffset) : 
        base(maxCounterSteps, maxClockSteps, maxSpeed, StartStepOffset)
    {
        this.Pin0 = pin0;
        this.Pin1 = pin1;
        this.Pin2 = pin2;
        this.Pin3 = pin3;
    }
    public override BotTangoSerial.Command GetRegisterCommand(SerialController controller)
    {
        // The pins are passed in Pin0 to Pin3 order, followed by the limits and the offset that is
        // read at this moment.
        return new Command.RegisterPinStepper(controller, Pin0, Pin1, Pin2, Pin3, MaxCounterSteps, MaxClockSteps, MaxSpeed, StartStepOffset());
    }

    public override string GetDescription()
    {
        return "Pin stepper " + Pin0.ToString() +" "+ Pin1.ToString() + " " + Pin2.ToString() + " " + Pin3.ToString();
    }

    public override string GetIdentifier()
    {
        // Only Pin0 forms the identifier, so steppers that share Pin0 but differ in other pins get
        // the same identifier.
        return Pin0.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
