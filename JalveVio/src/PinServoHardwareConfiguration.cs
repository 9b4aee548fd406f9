/*
 * A servo on a single pin. PWM limits, speed and a start-PWM callback go to the base
 * configuration.
 */
using System;
using UnityEngine;
using BotTangoSerial;

public class PinServoHardwareConfiguration : ServoHardwareConfiguration
{
    public readonly int Pin;

    public PinServoHardwareConfiguration(int pin, int minPwm, int maxPwm, int maxSpeed, Func<int> startPwm) :
        base(minPwm, maxPwm, maxSpeed, startPwm)
    {
        Pin = pin;
    }

    public override string GetIdentifier()
    {
        // The identifier is the pin number alone, so two pin servos share an identifier only when
        // they use the same pin.
        return Pin.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public override string GetDescription()
    {
        return "Pin Servo " + Pin.ToString();
    }

    public override Command GetRegisterCommand(SerialController controller)
    {
        // StartPWM is evaluated here, when the command is created.
        return new Command.RegisterPinServo(controller, Pin, MinPwm, MaxPwm, MaxSpeed, StartPWM());
    }
}
