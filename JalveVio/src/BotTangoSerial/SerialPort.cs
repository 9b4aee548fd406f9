/*
 * Declares the contracts of the serial layer: controller statuses, logging, controller callbacks,
 * effectors, hardware configurations, curves, the bridge to a port, the serial mode and a clock.
 * Effectors take a hardware configuration and curves, and configurations and curves each turn into
 * a Command for a given controller. The internal effector side reports a time range for its
 * highest-priority command and pops that command.
 */
using UnityEngine;

using System;

namespace BotTangoSerial {
  /// <summary>
  /// Statuses a controller can report, from a missing master or port, through handshake and version
  /// problems, to Connected.
  /// </summary>
  public enum SerialControllerStatus {
    MasterNotLive,
    ControllerNotLive,
    BadExactPort,
    EmptyQuery,
    CollidedQuery,
    MultipleQueryHits,
    NoPort,
    CantOpenPort,
    PortIsBusy,
    CollidedController,
    PortStillClosing,
    WaitingForHandshake,
    HandshakeTimedOut,
    BadVersion,
    NotAcceptingCommands,
    Resetting,
    MiscError,
    CommandUndelivered,
    Connected
  }

  /// <summary>
  /// Utils.Log forwards each message here when Utils.Logger is set.
  /// </summary>
  public interface ILogger {
    void log(string msg);
  }

  public interface ISerialControllerCallbacks {
    void OnHandshakeSuccessful(SerialController source, string driverVersion);
    void OnHandshakeWrongVersion(SerialController source, string driverVersion);
    void OnHandshakeListenOnly(SerialController source, string driverVersion);
    void OnError(SerialController source, Exception error, bool isFatal);
    void OnControllerStopped(SerialController source, string portName);
    void OnMotorPositionReported(SerialController source, float position);
  }

  public interface ISerialEffector : ISerialEffectorInternal {
    void SetHardwareConfiguration(ISerialHardwareConfiguration configuration);
    void Start();
    void Stop();
    void ManualResync(int syncValue);
    void AddCurve(ISerialCurve curve);
    void ClearAllCurves(bool alsoClearOnDevice = true);
  }

  public interface ISerialHardwareConfiguration {
    Command GetRegisterCommand(SerialController controller = null);
    Command GetDeregisterCommand(SerialController controller);
    string GetDescription();
    string GetIdentifier();
  }

  public interface ISerialCurve {
    float StartTime { get; }
    float EndTime { get; }

    ISerialCurve CloneWithMSRelativeToStartTime(long now);
    Command GetSetCurveCommand(SerialController serialController, string identifier, bool offsetFromLastSync);
  }

  public interface ISerialEffectorInternal {
    TimeRange GetHighestPriorityCommand();
    Command PopHighestPriorityCommand();
    ISerialHardwareConfiguration HardwareConfiguration { get; }

    void Invalidate();
  }

  public interface ISerialBridge {
    void ClearIncomingBuffer();
    string Read();
    void SendCommand(Command command, bool safe);
    void ClosePort();
    string PortName { get; }
    bool IsOpen { get; }
  }

  /// <summary>
  /// JUST_LOG and REAL are the values SerialLibrary.Setup stores in Config.SerialMode.
  /// </summary>
  public enum SerialMode {
    JUST_LOG,
    REAL
  }

  public interface ISerialTime {
    /// <summary>
    /// SerialTime's providers return milliseconds, counted from their own creation or held at a
    /// fixed value.
    /// </summary>
    long Now { get; }
  }
}
