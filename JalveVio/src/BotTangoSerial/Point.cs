using Newtonsoft.Json;

namespace BotTangoSerial {
  /// <summary>
  /// An immutable (x, y) pair: time and normalized movement for curve ends, or offsets from an
  /// end for curve controls. A class, so a missing tangent can be null.
  /// </summary>
  public class Point {
    [JsonConstructor]
    public Point(float x, float y) {
      X = x;
      Y = y;
    }

    public float X { get; }
    public float Y { get; }

    public override string ToString() {
      return "(" + X + ", " + Y + ")";
    }
  }
}
