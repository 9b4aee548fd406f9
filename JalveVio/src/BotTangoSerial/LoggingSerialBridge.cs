using System.Collections.Generic;

namespace BotTangoSerial {
  /// <summary>
  /// The JUST_LOG port: every command is logged, and the bridge answers as a device running the
  /// expected driver would (the handshake with that version, OK to everything else).
  /// </summary>
  internal class LoggingSerialBridge : ISerialBridge {
    private readonly string _driverVersion;
    private readonly Queue<string> _replies = new Queue<string>();

    public LoggingSerialBridge(string portName, string driverVersion) {
      PortName = portName;
      _driverVersion = driverVersion;
      IsOpen = true;
    }

    public string PortName { get; }
    public bool IsOpen { get; private set; }

    public void ClearIncomingBuffer() {
      lock (_replies) {
        _replies.Clear();
      }
    }

    public string Read() {
      lock (_replies) {
        return _replies.Count > 0 ? _replies.Dequeue() : null;
      }
    }

    public void SendCommand(Command command, bool safe) {
      Utils.Log(PortName + " << " + command.Raw);
      lock (_replies) {
        if (command is Command.Handshake) {
          _replies.Enqueue("hello," + _driverVersion + command.Raw.Substring("hello".Length));
        } else {
          _replies.Enqueue("OK");
        }
      }
    }

    public void ClosePort() {
      IsOpen = false;
    }
  }
}
