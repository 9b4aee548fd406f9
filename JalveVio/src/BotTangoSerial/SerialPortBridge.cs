using System;
using System.Text;

namespace BotTangoSerial {
  /// <summary>
  /// A real port through System.IO.Ports. Lines end in \n (a \r before it is dropped); Read never
  /// blocks for long and gives null until a whole line is in.
  /// </summary>
  internal class SerialPortBridge : ISerialBridge {
    private readonly System.IO.Ports.SerialPort _port;
    private readonly StringBuilder _incoming = new StringBuilder();

    /// <summary>
    /// A port that cannot be opened throws SerialDeviceException with the system's reason.
    /// </summary>
    public SerialPortBridge(string portName, int baudRate) {
      _port = new System.IO.Ports.SerialPort(portName, baudRate) {
        ReadTimeout = 50,
        WriteTimeout = 1000
      };
      try {
        _port.Open();
      } catch (Exception e) {
        throw new SerialDeviceException(e.Message);
      }
    }

    public string PortName {
      get { return _port.PortName; }
    }

    public bool IsOpen {
      get { return _port.IsOpen; }
    }

    public void ClearIncomingBuffer() {
      _port.DiscardInBuffer();
      _incoming.Clear();
    }

    public string Read() {
      var line = TakeLine();
      if (line != null) {
        return line;
      }
      if (_port.BytesToRead <= 0) {
        return null;
      }
      _incoming.Append(_port.ReadExisting());
      return TakeLine();
    }

    /// <summary>
    /// With safe set, a failed write is only logged (used while closing, when the device may
    /// already be gone).
    /// </summary>
    public void SendCommand(Command command, bool safe) {
      try {
        _port.Write(command.Raw + "\n");
      } catch (Exception e) when (safe) {
        Utils.Log("Could not send " + command.Raw + ": " + e.Message);
      }
    }

    public void ClosePort() {
      try {
        _port.Close();
      } catch (Exception e) {
        Utils.Log("Error closing port " + _port.PortName + ": " + e.Message);
      }
    }

    private string TakeLine() {
      for (int i = 0; i < _incoming.Length; i++) {
        if (_incoming[i] == '\n') {
          var line = _incoming.ToString(0, i).TrimEnd('\r');
          _incoming.Remove(0, i + 1);
          return line;
        }
      }
      return null;
    }
  }
}
