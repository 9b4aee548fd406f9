using System;

namespace BotTangoSerial {
  /// <summary>
  /// Step limits either way and speed shared by the stepper kinds; StartStepOffset is read each
  /// time a register command is built.
  /// </summary>
  public abstract class StepperHardwareConfiguration : ISerialHardwareConfiguration {
    public readonly int MaxCounterSteps;
    public readonly int MaxClockSteps;
    public readonly int MaxSpeed;
    public readonly Func<int> StartStepOffset;

    protected StepperHardwareConfiguration(int maxCounterSteps, int maxClockSteps, int maxSpeed, Func<int> startStepOffset) {
      MaxCounterSteps = maxCounterSteps;
      MaxClockSteps = maxClockSteps;
      MaxSpeed = maxSpeed;
      StartStepOffset = startStepOffset;
    }

    public abstract Command GetRegisterCommand(SerialController controller = null);

    public virtual Command GetDeregisterCommand(SerialController controller) {
      return new Command.Deregister(controller, GetIdentifier());
    }

    public abstract string GetDescription();
    public abstract string GetIdentifier();
  }
}
