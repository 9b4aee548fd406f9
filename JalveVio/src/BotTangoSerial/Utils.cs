/*
 * Static helpers for the serial library: a replaceable logger, assertions that log and then throw
 * a plain Exception, and DebugDump, which drains a controller's pending commands into the log.
 */
using System.Runtime.CompilerServices;

namespace BotTangoSerial {
  public static class Utils {
    public static ILogger Logger = new ConsoleLogger();
    
    /// <summary>
    /// Synchronized on a static method locks on the Utils type, so log calls from several threads
    /// run one at a time.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public static void Log(string msg) {
      if (Logger != null) {
        Logger.log(msg);
      }
    }

    public static void AssertThat(bool assertion, string message = "") {
      if (!assertion) {
        Utils.Log("ASSERTION FAILED: " + message);
        throw new System.Exception("Assertion failed: " + message);
      }
    }

    public static void AssertNotNull(object obj) {
      if (obj == null) {
        Utils.Log("ASSERTION FAILED: Cannot be null");
        throw new System.Exception("Cannot be null");
      }
    }

    public static void DebugDump(this SerialController controller) {
      while (true) {
        var command = controller.GetNextCommand();
        if (command == null) {
          return;
        }

        Log(command.Raw);
      }
    }
  }
}
