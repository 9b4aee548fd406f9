/*
 * Supplies a millisecond clock for the serial code: by default the time elapsed since the system
 * provider was created, and once SerialTime.Now is assigned, that fixed value until it is assigned
 * again.
 */
using System;

namespace BotTangoSerial {

  internal class SystemTimeProvider : ISerialTime {
    public long Now {
      get { return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - _baseline; }
    }
    private long _baseline = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
  }

  internal class FakeTimeProvider : ISerialTime {
    public FakeTimeProvider(long fakeTime) {
      _fakeTime = fakeTime;
    }
    private long _fakeTime;

    public long Now {
      get { return _fakeTime; }
    }
  }
  public class SerialTime {
    internal static ISerialTime _time = new SystemTimeProvider();

    public static long Now {
      get { return _time.Now; }
      set { _time = new FakeTimeProvider(value); }
    }
  }

}
