/*
 * Describes a trigger event caster to the serial layer by one identifier, which names it in its
 * register command, its deregister command, its description and GetIdentifier.
 */
namespace BotTangoSerial {
  public class TriggerEventCasterHardwareConfiguration : ISerialHardwareConfiguration {
    public readonly string Identifier;

    public TriggerEventCasterHardwareConfiguration(string identifier) {
      Identifier = identifier;
    }

    /// <summary>
    /// With the default argument the controller is null, and it is passed on to the command as is.
    /// </summary>
    public Command GetRegisterCommand(SerialController controller = null) {
      return new Command.RegisterTriggerEvent(controller, Identifier);
    }

    public Command GetDeregisterCommand(SerialController controller) {
      return new Command.Deregister(controller, Identifier);
    }

    public string GetDescription() {
      return "Trigger Event: " + Identifier;
    }

    public string GetIdentifier() {
      return Identifier;
    }
  }
}
