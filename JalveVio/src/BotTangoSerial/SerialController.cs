using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace BotTangoSerial {
  /// <summary>
  /// Owns one port. Start opens it on a thread of its own, which does the handshake and then sends
  /// queued commands one at a time, each waiting for the device's OK: first the controller's own
  /// queue, then the effector command with the earliest TimeRange start, curves only once they
  /// start within LookaheadMs. Callbacks come from that thread, except OnControllerStopped after a
  /// Stop, which Stop makes itself once the port is closed. A failure is reported through OnError
  /// and stops the controller; every start ends in exactly one OnControllerStopped.
  /// </summary>
  public class SerialController {
    public const int HandshakeTimeoutMs = 4000;
    public const int HandshakeResendMs = 1000;
    public const int AckTimeoutMs = 1000;
    public const int LookaheadMs = 1000;

    private class Session {
      public string PortName;
      public int BaudRate;
      public string DriverVersion;
      public ISerialControllerCallbacks Callbacks;
      public volatile ISerialBridge Bridge;
      public volatile bool StopRequested;
      public Thread Thread;
    }

    private readonly Func<string> _name;
    private readonly List<ISerialEffector> _effectors = new List<ISerialEffector>();
    private readonly Queue<Command> _queue = new Queue<Command>();
    private volatile Session _session;

    internal readonly object SyncRoot = new object();

    public SerialController(Func<string> name) {
      _name = name;
    }

    public string Name {
      get { return _name(); }
    }

    public bool IsStarted {
      get { return _session != null; }
    }

    public bool IsOpen {
      get {
        var bridge = _session?.Bridge;
        return bridge != null && bridge.IsOpen;
      }
    }

    /// <summary>
    /// The open port's name, or string.Empty when not open.
    /// </summary>
    public string Port {
      get {
        var bridge = _session?.Bridge;
        return bridge != null && bridge.IsOpen ? bridge.PortName : string.Empty;
      }
    }

    /// <summary>
    /// SerialTime (ms) when the last time sync went to the device; curve start times are sent
    /// relative to it.
    /// </summary>
    public long LastSyncTime { get; private set; }

    public void Start(string portName, int baudRate, string driverVersion, ISerialControllerCallbacks callbacks) {
      Utils.AssertThat(!IsStarted, "Controller " + Name + " is already started");
      Utils.Log("Starting controller " + Name + " on port " + portName);
      var session = new Session {
        PortName = portName,
        BaudRate = baudRate,
        DriverVersion = driverVersion,
        Callbacks = callbacks
      };
      session.Thread = new Thread(() => Run(session)) { IsBackground = true, Name = "Serial " + portName };
      _session = session;
      session.Thread.Start();
    }

    /// <summary>
    /// Waits for the thread to close the port, then calls OnControllerStopped before returning.
    /// </summary>
    public void Stop() {
      var session = _session;
      if (session == null || !EndSession(session)) {
        return;
      }
      Utils.Log("Stopping controller " + Name);
      session.StopRequested = true;
      if (Thread.CurrentThread != session.Thread) {
        session.Thread.Join(3000);
      }
      session.Callbacks?.OnControllerStopped(this, session.PortName);
    }

    public void SanityCheckState() {
      var session = _session;
      Utils.AssertThat(session == null || session.Thread.IsAlive, "Controller " + Name + " is started but its thread has ended");
    }

    public void ClearAllEffectorCurves() {
      foreach (var effector in GetAllEffectors()) {
        effector.ClearAllCurves();
      }
    }

    /// <summary>
    /// Takes the next command whatever its time; null when nothing is queued.
    /// </summary>
    public Command GetNextCommand() {
      return NextCommand(float.PositiveInfinity);
    }

    public ISerialEffector AddServo(ServoHardwareConfiguration configuration) {
      return AddEffector(configuration);
    }

    public ISerialEffector AddStepper(StepperHardwareConfiguration configuration) {
      return AddEffector(configuration);
    }

    public ISerialEffector AddCustomMotor(CustomMotorHardwareConfiguration configuration) {
      return AddEffector(configuration);
    }

    public ISerialEffector AddEventCaster(CurvedEventCasterHardwareConfiguration configuration) {
      return AddEffector(configuration);
    }

    public ISerialEffector AddEventCaster(OnOffEventCasterHardwareConfiguration configuration) {
      return AddEffector(configuration);
    }

    public ISerialEffector AddEventCaster(TriggerEventCasterHardwareConfiguration configuration) {
      return AddEffector(configuration);
    }

    /// <summary>
    /// Stops the effector, so a device that has it gets a deregister.
    /// </summary>
    public void RemoveEffector(ISerialEffector effector) {
      lock (SyncRoot) {
        Utils.AssertThat(_effectors.Contains(effector), "Cannot remove non-present effector");
        _effectors.Remove(effector);
        effector.Stop();
      }
    }

    public ICollection<ISerialEffector> GetAllEffectors() {
      lock (SyncRoot) {
        return new List<ISerialEffector>(_effectors);
      }
    }

    /// <summary>
    /// True for whichever of Stop and the thread's own ending gets there first.
    /// </summary>
    private bool EndSession(Session session) {
      lock (SyncRoot) {
        if (_session != session) {
          return false;
        }
        _session = null;
        return true;
      }
    }

    internal void Enqueue(Command command) {
      lock (SyncRoot) {
        _queue.Enqueue(command);
      }
    }

    private ISerialEffector AddEffector(ISerialHardwareConfiguration configuration) {
      var effector = new SerialEffector(this, configuration);
      lock (SyncRoot) {
        _effectors.Add(effector);
      }
      Utils.Log("Added effector " + configuration.GetDescription() + " to controller " + Name);
      return effector;
    }

    private Command NextCommand(float latestStart) {
      lock (SyncRoot) {
        while (true) {
          if (_queue.Count > 0) {
            return _queue.Dequeue();
          }
          ISerialEffector best = null;
          TimeRange bestRange = null;
          foreach (var effector in _effectors) {
            var range = effector.GetHighestPriorityCommand();
            if (range != null && (bestRange == null || range.StartTime < bestRange.StartTime)) {
              best = effector;
              bestRange = range;
            }
          }
          if (best == null || bestRange.StartTime > latestStart) {
            return null;
          }
          var command = best.PopHighestPriorityCommand();
          if (command != null) {
            return command;
          }
        }
      }
    }

    private void Run(Session session) {
      var callbacks = session.Callbacks;
      bool accepting = false;
      try {
        session.Bridge = Config.SerialMode == SerialMode.JUST_LOG
          ? (ISerialBridge)new LoggingSerialBridge(session.PortName, session.DriverVersion)
          : new SerialPortBridge(session.PortName, session.BaudRate);
        var bridge = session.Bridge;
        bridge.ClearIncomingBuffer();

        accepting = Handshake(session);

        Command awaiting = null;
        var sinceSent = new Stopwatch();
        while (!session.StopRequested) {
          var line = bridge.Read();
          if (line != null) {
            HandleLine(line, ref awaiting, callbacks);
          }
          if (awaiting != null && sinceSent.ElapsedMilliseconds > AckTimeoutMs) {
            throw new CommandUndeliverableException(awaiting, "No acknowledgement from the device for: " + awaiting.Raw);
          }
          if (awaiting == null && accepting) {
            var command = NextCommand(SerialTime.Now + LookaheadMs);
            if (command != null) {
              if (command is Command.SyncTime) {
                LastSyncTime = SerialTime.Now;
              }
              bridge.SendCommand(command, false);
              awaiting = command;
              sinceSent.Restart();
              continue;
            }
          }
          if (line == null) {
            Thread.Sleep(1);
          }
        }

        if (accepting) {
          bridge.SendCommand(new Command.DeregisterAll(this), true);
        }
      } catch (Exception e) {
        if (!session.StopRequested) {
          Utils.Log("Controller " + Name + " failed: " + e.Message);
          callbacks?.OnError(this, e, true);
        }
      } finally {
        session.Bridge?.ClosePort();
        Utils.Log("Controller " + Name + " stopped on port " + session.PortName);
        if (EndSession(session)) {
          callbacks?.OnControllerStopped(this, session.PortName);
        }
      }
    }

    /// <summary>
    /// Sends hello with a random code until the device answers hello,version,code[,listenOnly].
    /// Other lines (a boot banner) are skipped. Returns whether the device takes commands: on a
    /// good answer the device is cleared, its clock synced and every effector registered again.
    /// </summary>
    private bool Handshake(Session session) {
      var bridge = session.Bridge;
      var callbacks = session.Callbacks;
      var code = new Random().Next(1000, 10000);
      var elapsed = Stopwatch.StartNew();
      long lastSent = -HandshakeResendMs;
      while (!session.StopRequested) {
        if (elapsed.ElapsedMilliseconds >= HandshakeTimeoutMs) {
          throw new HandshakeTimeoutException();
        }
        if (elapsed.ElapsedMilliseconds - lastSent >= HandshakeResendMs) {
          bridge.SendCommand(new Command.Handshake(this, code), false);
          lastSent = elapsed.ElapsedMilliseconds;
        }
        var line = bridge.Read();
        if (line == null) {
          Thread.Sleep(1);
          continue;
        }
        var fields = line.Split(',');
        if (fields.Length < 3 || fields[0] != "hello" || fields[2] != code.ToString(CultureInfo.InvariantCulture)) {
          continue;
        }
        var version = fields[1];
        if (version != session.DriverVersion) {
          Utils.Log("Controller " + Name + " found driver version " + version + ", expected " + session.DriverVersion);
          callbacks?.OnHandshakeWrongVersion(this, version);
          return false;
        }
        if (fields.Length > 3 && fields[3] == "listenOnly") {
          callbacks?.OnHandshakeListenOnly(this, version);
          return false;
        }
        lock (SyncRoot) {
          _queue.Clear();
          _queue.Enqueue(new Command.DeregisterAll(this));
          _queue.Enqueue(new Command.SyncTime(this));
          foreach (var effector in _effectors) {
            effector.Invalidate();
          }
        }
        callbacks?.OnHandshakeSuccessful(this, version);
        return true;
      }
      return false;
    }

    /// <summary>
    /// OK acknowledges the command in flight; err... is a device error; boot means the device
    /// restarted; pos,value reports a motor position. Late hello answers are ignored.
    /// </summary>
    private void HandleLine(string line, ref Command awaiting, ISerialControllerCallbacks callbacks) {
      if (line == "OK") {
        awaiting = null;
      } else if (line.StartsWith("err", StringComparison.Ordinal)) {
        throw new SerialDeviceException(line);
      } else if (line == "boot") {
        throw new DeviceResetException();
      } else if (line.StartsWith("pos,", StringComparison.Ordinal)) {
        float position;
        if (float.TryParse(line.Substring(4), NumberStyles.Float, CultureInfo.InvariantCulture, out position)) {
          callbacks?.OnMotorPositionReported(this, position);
        }
      } else if (!line.StartsWith("hello,", StringComparison.Ordinal) && line.Length > 0) {
        Utils.Log("Controller " + Name + " got: " + line);
      }
    }
  }
}
