/*
 * A servo reached through an I2C address and pin. PWM limits, maximum speed and a start-PWM
 * callback go to the base configuration, and the class supplies the identifier, description and
 * registration command.
 */
using System;
using UnityEngine;
using BotTangoSerial;
using Command = BotTangoSerial.Command;

public class I2CServoHardwareConfiguration : ServoHardwareConfiguration
{
    public readonly int I2CAddress;
    public readonly int Pin;

    public I2CServoHardwareConfiguration(int address, int pin, int minPwm, int maxPwm, int maxSpeed, Func<int> startPwm) :
        base(minPwm, maxPwm, maxSpeed, startPwm)
    {
        I2CAddress = address;
        Pin = pin;
    }

    public override string GetIdentifier()
    {
        // The two numbers are joined with no separator, so address 12 with pin 3 and address 1
        // with pin 23 both give "123".
        return I2CAddress.ToString(System.Globalization.CultureInfo.InvariantCulture) + Pin.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public override string GetDescription()
    {
        return "I2C Servo: " + I2CAddress.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + Pin.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public override Command GetRegisterCommand(SerialController controller)
    {
        // startPwm is invoked here, so the start value is read when the command is built rather
        // than at construction.
        return new Command.RegisterI2CServo(controller, I2CAddress, Pin, MinPwm, MaxPwm, MaxSpeed, StartPWM());
    }
}
