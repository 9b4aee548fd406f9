/*
 * Describes a curved event caster for one controller. Its register command sends the identifier,
 * the maximum normalized speed and a start movement, both scaled by MovementScale; deregister
 * sends only the identifier.
 */
using System;

namespace BotTangoSerial {
  public class CurvedEventCasterHardwareConfiguration : ISerialHardwareConfiguration {
    public readonly string Identifier;
    public readonly float MaxNormalizedSpeed;
    public readonly Func<float> StartMovement;

    public CurvedEventCasterHardwareConfiguration(string identifier, float maxNormalizedSpeed, Func<float> startMovement) {
      Identifier = identifier;
      MaxNormalizedSpeed = maxNormalizedSpeed;
      StartMovement = startMovement;
    }

    /// <summary>
    /// StartMovement is called on every register, so a registration after a new handshake sends the
    /// movement of that moment.
    /// </summary>
    public Command GetRegisterCommand(SerialController controller = null) {
      return new Command.RegisterCurvedEvent(controller, Identifier, MaxNormalizedSpeed, StartMovement());
    }

    public Command GetDeregisterCommand(SerialController controller) {
      return new Command.Deregister(controller, Identifier);
    }

    public string GetDescription() {
      return "Curved Event: " + Identifier;
    }

    public string GetIdentifier() {
      return Identifier;
    }
  }
}
