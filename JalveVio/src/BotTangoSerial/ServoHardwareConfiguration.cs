using System;

namespace BotTangoSerial {
  /// <summary>
  /// PWM limits and speed shared by the servo kinds; StartPWM is read each time a register
  /// command is built.
  /// </summary>
  public abstract class ServoHardwareConfiguration : ISerialHardwareConfiguration {
    public readonly int MinPwm;
    public readonly int MaxPwm;
    public readonly int MaxSpeed;
    public readonly Func<int> StartPWM;

    protected ServoHardwareConfiguration(int minPwm, int maxPwm, int maxSpeed, Func<int> startPwm) {
      MinPwm = minPwm;
      MaxPwm = maxPwm;
      MaxSpeed = maxSpeed;
      StartPWM = startPwm;
    }

    public abstract Command GetRegisterCommand(SerialController controller = null);

    public virtual Command GetDeregisterCommand(SerialController controller) {
      return new Command.Deregister(controller, GetIdentifier());
    }

    public abstract string GetDescription();
    public abstract string GetIdentifier();
  }
}
