using System;
using System.Collections.Generic;

namespace BotTangoSerial {
  /// <summary>
  /// One registered device on a controller (servo, stepper, custom motor or event caster; the
  /// hardware configuration makes the difference). It queues its commands: register, deregister,
  /// clear and sync go first in the order asked, then curves by start time. Commands are built when
  /// popped, so register sends the start value of that moment and curves are timed against the
  /// controller's last time sync. All state is guarded by the controller's lock, since the
  /// controller's thread pops while the app adds.
  /// </summary>
  internal class SerialEffector : ISerialEffector {
    private static readonly TimeRange Immediate = new TimeRange(float.NegativeInfinity, float.NegativeInfinity);

    private readonly SerialController _controller;
    private readonly Queue<Func<Command>> _immediate = new Queue<Func<Command>>();
    private readonly List<ISerialCurve> _curves = new List<ISerialCurve>();
    private bool _started;
    private bool _registered;

    public SerialEffector(SerialController controller, ISerialHardwareConfiguration configuration) {
      Utils.AssertNotNull(configuration);
      _controller = controller;
      HardwareConfiguration = configuration;
    }

    public ISerialHardwareConfiguration HardwareConfiguration { get; private set; }

    public void SetHardwareConfiguration(ISerialHardwareConfiguration configuration) {
      Utils.AssertNotNull(configuration);
      lock (_controller.SyncRoot) {
        var old = HardwareConfiguration;
        HardwareConfiguration = configuration;
        if (!_started) {
          return;
        }
        if (_registered) {
          _registered = false;
          _immediate.Enqueue(() => old.GetDeregisterCommand(_controller));
        }
        _immediate.Enqueue(Register);
      }
    }

    public void Start() {
      lock (_controller.SyncRoot) {
        if (_started) {
          return;
        }
        _started = true;
        _immediate.Enqueue(Register);
      }
    }

    /// <summary>
    /// Drops everything queued; a device that already has the effector gets a deregister through
    /// the controller's own queue, so it is sent even after the effector is removed.
    /// </summary>
    public void Stop() {
      lock (_controller.SyncRoot) {
        _started = false;
        _immediate.Clear();
        _curves.Clear();
        if (_registered) {
          _registered = false;
          _controller.Enqueue(HardwareConfiguration.GetDeregisterCommand(_controller));
        }
      }
    }

    public void ManualResync(int syncValue) {
      lock (_controller.SyncRoot) {
        if (_started) {
          _immediate.Enqueue(() => new Command.SyncMotor(_controller, HardwareConfiguration.GetIdentifier(), syncValue));
        }
      }
    }

    /// <summary>
    /// The curve's times are seconds from now; it is kept in milliseconds of SerialTime.
    /// </summary>
    public void AddCurve(ISerialCurve curve) {
      lock (_controller.SyncRoot) {
        if (!_started) {
          return;
        }
        var clone = curve.CloneWithMSRelativeToStartTime(SerialTime.Now);
        int index = _curves.FindIndex(c => c.StartTime > clone.StartTime);
        _curves.Insert(index < 0 ? _curves.Count : index, clone);
      }
    }

    public void ClearAllCurves(bool alsoClearOnDevice = true) {
      lock (_controller.SyncRoot) {
        _curves.Clear();
        if (alsoClearOnDevice && _started) {
          _immediate.Enqueue(() => new Command.ClearCurves(_controller, HardwareConfiguration.GetIdentifier()));
        }
      }
    }

    public TimeRange GetHighestPriorityCommand() {
      lock (_controller.SyncRoot) {
        if (_immediate.Count > 0) {
          return Immediate;
        }
        if (_curves.Count > 0) {
          return new TimeRange(_curves[0].StartTime, _curves[0].EndTime);
        }
        return null;
      }
    }

    /// <summary>
    /// May return null when the queued step turned out to have nothing to send.
    /// </summary>
    public Command PopHighestPriorityCommand() {
      lock (_controller.SyncRoot) {
        if (_immediate.Count > 0) {
          return _immediate.Dequeue()();
        }
        if (_curves.Count > 0) {
          var curve = _curves[0];
          _curves.RemoveAt(0);
          return curve.GetSetCurveCommand(_controller, HardwareConfiguration.GetIdentifier(), true);
        }
        return null;
      }
    }

    /// <summary>
    /// The device's state is unknown (a new connection): forget what was sent and register again.
    /// </summary>
    public void Invalidate() {
      lock (_controller.SyncRoot) {
        _registered = false;
        _immediate.Clear();
        _curves.Clear();
        if (_started) {
          _immediate.Enqueue(Register);
        }
      }
    }

    private Command Register() {
      if (_registered) {
        return null;
      }
      _registered = true;
      return HardwareConfiguration.GetRegisterCommand(_controller);
    }
  }
}
