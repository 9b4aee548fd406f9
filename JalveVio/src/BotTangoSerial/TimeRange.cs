namespace BotTangoSerial {
  // immutable, do not edit
  public class TimeRange {

    public TimeRange(
      float startTime,
      float endTime) {
      StartTime = startTime;
      EndTime = endTime;
    }

    public float StartTime { get; }
    public float EndTime { get; }
  }
}
