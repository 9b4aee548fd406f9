/*
 * Describes a motor moved by user driver code. Its register command sends the identifier, the
 * signal range, the maximum speed and a start signal as invariant integers; deregister names only
 * the identifier.
 */
using System;

namespace BotTangoSerial {
  /// <summary>
  /// A motor the user's own driver code moves, known by a user-set identifier.
  /// </summary>
  public class CustomMotorHardwareConfiguration : ISerialHardwareConfiguration {
    public readonly string Identifier;
    public readonly int MinSignal;
    public readonly int MaxSignal;
    public readonly int MaxSpeed;
    public readonly Func<int> StartSignal;

    public CustomMotorHardwareConfiguration(string identifier, int minSignal, int maxSignal, int maxSpeed, Func<int> startSignal) {
      Identifier = identifier;
      MinSignal = minSignal;
      MaxSignal = maxSignal;
      MaxSpeed = maxSpeed;
      StartSignal = startSignal;
    }

    /// <summary>
    /// StartSignal is called on every register, so each registration, including the one after a new
    /// handshake, sends the signal current at that moment.
    /// </summary>
    public Command GetRegisterCommand(SerialController controller = null) {
      return new Command.RegisterCustomMotor(controller, Identifier, MinSignal, MaxSignal, MaxSpeed, StartSignal());
    }

    public Command GetDeregisterCommand(SerialController controller) {
      return new Command.Deregister(controller, Identifier);
    }

    public string GetDescription() {
      return "Custom Motor: " + Identifier;
    }

    public string GetIdentifier() {
      return Identifier;
    }
  }
}
