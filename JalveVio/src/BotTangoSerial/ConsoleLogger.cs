/*
 * Writes each log message as one line to the standard console output.
 */
using System;

namespace BotTangoSerial {
  public class ConsoleLogger : ILogger {
    public void log(string msg) {
      Console.WriteLine(msg);
    }
  }
}
