/*
 * Setup replaces Utils' shared logger (null silences logging) and sets the serial mode.
 */
namespace BotTangoSerial {
  public static class SerialLibrary {
    public static void Setup(ILogger logger, SerialMode serialMode) {
      Utils.Logger = logger;
      Config.SerialMode = serialMode;
    }
  }
}
