/*
 * Describes an on/off event caster. Its register command sends the identifier and the start state,
 * read from StartOn at each call and sent as 1 or 0; deregister sends the identifier alone.
 */
using System;

namespace BotTangoSerial {
  public class OnOffEventCasterHardwareConfiguration : ISerialHardwareConfiguration {
    public readonly string Identifier;
    public readonly Func<bool> StartOn;

    public OnOffEventCasterHardwareConfiguration(string identifier, Func<bool> startOn) {
      Identifier = identifier;
      StartOn = startOn;
    }

    public Command GetRegisterCommand(SerialController controller = null) {
      return new Command.RegisterOnOffEvent(controller, Identifier, StartOn());
    }

    public Command GetDeregisterCommand(SerialController controller) {
      return new Command.Deregister(controller, Identifier);
    }

    public string GetDescription() {
      return "On Off Event: " + Identifier;
    }

    public string GetIdentifier() {
      return Identifier;
    }
  }
}
