/*
 * Holds one time for both start and end: first seconds from now, then SerialTime milliseconds
 * after cloning. A set on/off value turns the command it builds from a trigger into a switch.
 */
namespace BotTangoSerial {
  /// <summary>
  /// A single moment: a trigger, or with an on/off value a switch at that time.
  /// </summary>
  public class ImpulseCurve : ISerialCurve {
    private readonly float _time;
    private readonly bool? _on;

    public ImpulseCurve(float timeSeconds) {
      _time = timeSeconds;
    }

    public ImpulseCurve(float timeSeconds, bool on) {
      _time = timeSeconds;
      _on = on;
    }

    private ImpulseCurve(float time, bool? on) {
      _time = time;
      _on = on;
    }

    public float StartTime {
      get { return _time; }
    }

    public float EndTime {
      get { return _time; }
    }

    public ISerialCurve CloneWithMSRelativeToStartTime(long now) {
      // For example, 1.5 s with now at 10000 becomes 11500 ms, and a missing on/off value stays
      // null through the private constructor.
      return new ImpulseCurve(now + _time * 1000f, _on);
    }

    public Command GetSetCurveCommand(SerialController serialController, string identifier, bool offsetFromLastSync) {
      long offset = offsetFromLastSync && serialController != null ? serialController.LastSyncTime : 0;
      // With the last sync at 11000, a time of 11500 is sent as start 500.
      long start = (long)System.Math.Round(_time) - offset;
      if (_on.HasValue) {
        return new Command.SetOnOff(serialController, identifier, start, _on.Value);
      }
      return new Command.SetTrigger(serialController, identifier, start);
    }
  }
}
