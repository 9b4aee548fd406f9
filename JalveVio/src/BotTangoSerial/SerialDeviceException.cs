/*
 * Exception types for the serial layer: device responses, undeliverable commands, handshake
 * timeouts and device resets; only the first two carry a message.
 */
using System;

namespace BotTangoSerial {
  public class SerialDeviceException : Exception {
    public SerialDeviceException(string response): base(response) { }
  }

  public class CommandUndeliverableException : Exception {
    public CommandUndeliverableException(Command command, string message): base(message) {}
  }

  public class HandshakeTimeoutException : Exception {}
  public class DeviceResetException : Exception {}
}
