/*
 * Two enums: the active animation view and a status indicator colour.
 */
using BotTangoSerial;
using UnityEngine;

public enum ActiveAnimationView {
  Dope,
  Graph,
  Simulate
}

public enum StatusIndicatiorColor {
  Red,
  Yellow,
  Green
}
