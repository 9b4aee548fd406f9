using System;

namespace BotTangoSerial {
  /// <summary>
  /// A cubic Bézier of movement (Y) over time (X). Start and End are the curve's ends; StartControl
  /// and EndControl are offsets from Start and End, so moving an end moves its control with it.
  /// </summary>
  public class BezierCurve : ISerialCurve {
    public BezierCurve(Point start, Point startControl, Point end, Point endControl) {
      Start = start;
      StartControl = startControl;
      End = end;
      EndControl = endControl;
    }

    public BezierCurve(BezierCurve other)
      : this(other.Start, other.StartControl, other.End, other.EndControl) {
    }

    public Point Start { get; set; }
    public Point StartControl { get; }
    public Point EndControl { get; }
    public Point End { get; set; }

    public float StartTime {
      get { return Start.X; }
    }

    public float EndTime {
      get { return End.X; }
    }

    /// <summary>
    /// The movement at time x: x is clamped to the curve's span, then the curve parameter whose
    /// time is x is found by bisection.
    /// </summary>
    public float Evaluate(float x) {
      if (End.X <= Start.X) {
        return End.Y;
      }
      double t = SolveT(x);
      return (float)Cubic(Start.Y, Start.Y + StartControl.Y, End.Y + EndControl.Y, End.Y, t);
    }

    /// <summary>
    /// Splits at time x by de Casteljau; both halves keep the shape of this curve.
    /// </summary>
    public void Bisect(float x, out BezierCurve left, out BezierCurve right) {
      double t = End.X <= Start.X ? 0 : SolveT(x);
      double x0 = Start.X, x1 = Start.X + StartControl.X, x2 = End.X + EndControl.X, x3 = End.X;
      double y0 = Start.Y, y1 = Start.Y + StartControl.Y, y2 = End.Y + EndControl.Y, y3 = End.Y;

      double x01 = Lerp(x0, x1, t), x12 = Lerp(x1, x2, t), x23 = Lerp(x2, x3, t);
      double y01 = Lerp(y0, y1, t), y12 = Lerp(y1, y2, t), y23 = Lerp(y2, y3, t);
      double x012 = Lerp(x01, x12, t), x123 = Lerp(x12, x23, t);
      double y012 = Lerp(y01, y12, t), y123 = Lerp(y12, y23, t);
      double xm = Lerp(x012, x123, t), ym = Lerp(y012, y123, t);

      left = new BezierCurve(Start, P(x01 - x0, y01 - y0), P(xm, ym), P(x012 - xm, y012 - ym));
      right = new BezierCurve(P(xm, ym), P(x123 - xm, y123 - ym), End, P(x23 - x3, y23 - y3));
    }

    /// <summary>
    /// Times go from seconds to milliseconds, the ends shifted by now; movements are unchanged.
    /// </summary>
    public ISerialCurve CloneWithMSRelativeToStartTime(long now) {
      return new BezierCurve(
        new Point(now + Start.X * 1000f, Start.Y),
        new Point(StartControl.X * 1000f, StartControl.Y),
        new Point(now + End.X * 1000f, End.Y),
        new Point(EndControl.X * 1000f, EndControl.Y));
    }

    /// <summary>
    /// Expects a curve in milliseconds (see CloneWithMSRelativeToStartTime).
    /// </summary>
    public Command GetSetCurveCommand(SerialController serialController, string identifier, bool offsetFromLastSync) {
      long offset = offsetFromLastSync && serialController != null ? serialController.LastSyncTime : 0;
      return new Command.SetCurve(serialController, identifier,
        (long)Math.Round(Start.X) - offset, (long)Math.Round(End.X - Start.X),
        Start.Y, StartControl.X, StartControl.Y, End.Y, EndControl.X, EndControl.Y);
    }

    public override string ToString() {
      return "Bezier " + Start + " " + StartControl + " " + EndControl + " " + End;
    }

    private double SolveT(float x) {
      double x0 = Start.X, x1 = Start.X + StartControl.X, x2 = End.X + EndControl.X, x3 = End.X;
      if (x <= x0) {
        return 0;
      }
      if (x >= x3) {
        return 1;
      }
      double lo = 0, hi = 1;
      for (int i = 0; i < 50; i++) {
        double mid = (lo + hi) / 2;
        if (Cubic(x0, x1, x2, x3, mid) < x) {
          lo = mid;
        } else {
          hi = mid;
        }
      }
      return (lo + hi) / 2;
    }

    private static double Cubic(double p0, double p1, double p2, double p3, double t) {
      double u = 1 - t;
      return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
    }

    private static double Lerp(double a, double b, double t) {
      return a + (b - a) * t;
    }

    private static Point P(double x, double y) {
      return new Point((float)x, (float)y);
    }
  }
}
