using Newtonsoft.Json;
using JalveVio.Bottango.Articulation;
using UnityEngine;

using BotTangoSerial;

/// <summary>
/// Listed from the least live state to fully live and synced.
/// </summary>
public enum EffectorStatus {
  MasterNotLive,
  DriverNotLive,
  EffectorNotLive,
  LiveAndDesynced,
  LiveAndSynced
}

/// <summary>
/// Connects a scene effector to a serial controller, registering and deregistering its hardware.
/// </summary>
public interface IHardwareEffector {
  ISerialEffector GetSerialEffector();
  void RegisterWithSerialController(SerialController controller);
  void DeregisterWithSerialController();
  bool CollidesWithEffector(IHardwareEffector otherEffector);
  string GetSerialIdentifier();
  EffectorStatus GetEffectorStatus();
  string GetName();

  /// <summary>
  /// With no override, the effector's own starting target is used.
  /// </summary>
  ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null);
  

  /// <summary>
  /// If the effector throttles movement, that limit needs to be expressed so the articulation tree
  /// can organize movements together. 
  /// This should return null if movement is not bound by normalized values in general (for things like speed
  /// controlled ESCs in which using normalized values is deeply unintuitive)
  /// </summary>
  /// <returns></returns>
  float? GetMaxNormalizedMovementPerSecond();
}
