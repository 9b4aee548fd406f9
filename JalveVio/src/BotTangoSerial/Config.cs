namespace BotTangoSerial {
  public static class Config {
    /// <summary>
    /// Read by SerialController when it starts: REAL opens the port, JUST_LOG only logs.
    /// </summary>
    public static SerialMode SerialMode { get; set; } = SerialMode.REAL;
  }
}
