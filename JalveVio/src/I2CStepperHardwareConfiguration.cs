/*
 * A stepper driven through an I2C address and pin. Step limits, speed and a start-offset callback
 * go to the base configuration, and the class supplies the registration command, description and
 * identifier.
 */
using System;
using UnityEngine;
using BotTangoSerial;

public class I2CStepperHardwareConfiguration : StepperHardwareConfiguration
{
    public readonly int Pin;
    public readonly int I2CAddress;

    /// <summary>
    /// The parameter order is pin then address, which is the reverse of the I2C servo constructor.
    /// </summary>
    public I2CStepperHardwareConfiguration(int pin, int I2CAddress, int maxCounterSteps, int maxClockSteps, int maxSpeed, Func<int> StartStepOffset) :
        base(maxCounterSteps, maxClockSteps, maxSpeed, StartStepOffset)
    {
        this.Pin = pin;
        this.I2CAddress = I2CAddress;
    }

    public override BotTangoSerial.Command GetRegisterCommand(SerialController controller)
    {
        // StartStepOffset is called at this point, so the offset reflects its value when
        // registration happens.
        return new Command.RegisterI2CStepper(controller, I2CAddress, Pin, MaxCounterSteps, MaxClockSteps, MaxSpeed, StartStepOffset());
    }

    public override string GetDescription()
    {
        return "I2C Stepper: " + I2CAddress.ToString(System.Globalization.CultureInfo.InvariantCulture) +" "+ Pin.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public override string GetIdentifier()
    {
        // Address and pin are concatenated with no separator, so different pairs can produce the
        // same identifier.
        return I2CAddress.ToString(System.Globalization.CultureInfo.InvariantCulture) + Pin.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
