using System;
using System.Globalization;
using System.Linq;

namespace BotTangoSerial {
  /// <summary>
  /// One line of the serial protocol: a name and its fields joined by commas, with no newline (the
  /// bridge adds it). Numbers are invariant integers, booleans 0 or 1, and normalized movements are
  /// scaled by MovementScale. The controller may be null, as when commands are built for export.
  /// The device answers each command with OK or an err... line, and the handshake with
  /// hello,version,code (plus ,listenOnly when it will not take commands).
  /// </summary>
  public class Command {
    public const int MovementScale = 8192;

    public Command(SerialController controller, string name, params object[] fields) {
      Controller = controller;
      Raw = string.Join(",", new[] { name }.Concat(fields.Select(Format)));
    }

    public SerialController Controller { get; }
    public string Raw { get; }

    public override string ToString() {
      return Raw;
    }

    private static string Format(object field) {
      switch (field) {
        case bool b:
          return b ? "1" : "0";
        case float f:
          return ((long)Math.Round(f * MovementScale)).ToString(CultureInfo.InvariantCulture);
        case IFormattable formattable:
          return formattable.ToString(null, CultureInfo.InvariantCulture);
        default:
          return field.ToString();
      }
    }

    public class Handshake : Command {
      public Handshake(SerialController controller, int code) : base(controller, "hello", code) {}
    }

    public class RegisterPinServo : Command {
      public RegisterPinServo(SerialController controller, int pin, int minPwm, int maxPwm, int maxSpeed, int startPwm)
        : base(controller, "regPinServo", pin, minPwm, maxPwm, maxSpeed, startPwm) {}
    }

    public class RegisterI2CServo : Command {
      public RegisterI2CServo(SerialController controller, int i2cAddress, int pin, int minPwm, int maxPwm, int maxSpeed, int startPwm)
        : base(controller, "regI2CServo", i2cAddress, pin, minPwm, maxPwm, maxSpeed, startPwm) {}
    }

    public class RegisterPinStepper : Command {
      public RegisterPinStepper(SerialController controller, int pin0, int pin1, int pin2, int pin3, int maxCounterSteps, int maxClockSteps, int maxSpeed, int startStepOffset)
        : base(controller, "regPinStepper", pin0, pin1, pin2, pin3, maxCounterSteps, maxClockSteps, maxSpeed, startStepOffset) {}
    }

    public class RegisterI2CStepper : Command {
      public RegisterI2CStepper(SerialController controller, int i2cAddress, int pin, int maxCounterSteps, int maxClockSteps, int maxSpeed, int startStepOffset)
        : base(controller, "regI2CStepper", i2cAddress, pin, maxCounterSteps, maxClockSteps, maxSpeed, startStepOffset) {}
    }

    public class RegisterStepDirStepper : Command {
      public RegisterStepDirStepper(SerialController controller, int stepPin, int dirPin, bool clockwiseIsLow, int maxCounterSteps, int maxClockSteps, int maxSpeed, int startStepOffset)
        : base(controller, "regStepDirStepper", stepPin, dirPin, clockwiseIsLow, maxCounterSteps, maxClockSteps, maxSpeed, startStepOffset) {}
    }

    public class RegisterCustomMotor : Command {
      public RegisterCustomMotor(SerialController controller, string identifier, int minSignal, int maxSignal, int maxSpeed, int startSignal)
        : base(controller, "regCustomMotor", identifier, minSignal, maxSignal, maxSpeed, startSignal) {}
    }

    /// <summary>
    /// Speed in normalized movement per second and start movement, both scaled.
    /// </summary>
    public class RegisterCurvedEvent : Command {
      public RegisterCurvedEvent(SerialController controller, string identifier, float maxNormalizedSpeed, float startMovement)
        : base(controller, "regCurvedEvent", identifier, maxNormalizedSpeed, startMovement) {}
    }

    public class RegisterOnOffEvent : Command {
      public RegisterOnOffEvent(SerialController controller, string identifier, bool startOn)
        : base(controller, "regOnOffEvent", identifier, startOn) {}
    }

    public class RegisterTriggerEvent : Command {
      public RegisterTriggerEvent(SerialController controller, string identifier)
        : base(controller, "regTriggerEvent", identifier) {}
    }

    public class Deregister : Command {
      public Deregister(SerialController controller, string identifier) : base(controller, "dereg", identifier) {}
    }

    public class DeregisterAll : Command {
      public DeregisterAll(SerialController controller) : base(controller, "deregAll") {}
    }

    /// <summary>
    /// The device takes the moment it receives this as time 0 for later curve start times.
    /// </summary>
    public class SyncTime : Command {
      public SyncTime(SerialController controller) : base(controller, "syncTime") {}
    }

    /// <summary>
    /// Tells the device that the motor's current position is this signal.
    /// </summary>
    public class SyncMotor : Command {
      public SyncMotor(SerialController controller, string identifier, int signal) : base(controller, "syncMotor", identifier, signal) {}
    }

    public class ClearCurves : Command {
      public ClearCurves(SerialController controller, string identifier) : base(controller, "clearCurves", identifier) {}
    }

    /// <summary>
    /// Start and duration in ms, control x offsets in ms, movements scaled.
    /// </summary>
    public class SetCurve : Command {
      public SetCurve(SerialController controller, string identifier, long startMs, long durationMs,
        float startY, float startControlX, float startControlY, float endY, float endControlX, float endControlY)
        : base(controller, "curve", identifier, startMs, durationMs,
          startY, (long)Math.Round(startControlX), startControlY, endY, (long)Math.Round(endControlX), endControlY) {}
    }

    public class SetTrigger : Command {
      public SetTrigger(SerialController controller, string identifier, long startMs)
        : base(controller, "trigger", identifier, startMs) {}
    }

    public class SetOnOff : Command {
      public SetOnOff(SerialController controller, string identifier, long startMs, bool on)
        : base(controller, "onOff", identifier, startMs, on) {}
    }
  }
}
