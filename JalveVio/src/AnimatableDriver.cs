using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns targets into pose changes for one animatable and reports move timing and the related
/// curves, animatables and effectors.
/// </summary>
public interface IAnimatableDriver {
  IAnimatable GetAnimatable();
  void ExpressTarget(IAnimatableDriverTarget driverTarget);

  IAnimatableDriverTarget GetCurrentTarget();

  /// <summary>
  /// Home target will express this animatble entirely "at home".
  /// This is used prohgramaticaly to organize the skeleton to rest. We catagorise this as a different state
  /// from "not set"
  /// </summary>
  /// <returns></returns>
  IAnimatableDriverTarget GetHomeTarget();
  
  /// <summary>
  /// We has an optional return since if a motor has backlash, it may require an indefinate amount of time.
  /// If we can give a definite value, we should, so we get a preview of playback 
  /// in the Animation Editor (in order to determine if a move is realistic or needs tweaking)
  /// This can be seen as in concert with GetJogSpeedOfMoveInSeconds.
  /// Together they determine the expected real speed of a motor for movement within a gievn strat and end target.
  //// We do not guarantee if this ever returns a time longer than
  /// GetJogSpeedOfMoveInSeconds, so those considerations should be made
  /// </summary>
  /// <param name="startTarget"></param>
  /// <param name="endTarget"></param>
  /// <returns></returns>
  float? GetMaximumSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget);
  /// <summary>
  /// This should be the definitebvely longest a motor should take to move between two targets. We use this 
  /// to determine the size of the move window. If we cna give a slower Maximum value, we should, but we should
  /// always have some determinable time of a move.
  /// This can be seen as in concert with GetMaximumSpeedOfMoveInSeconds.
  /// Together they determine the expected real speed of a motor for movement within a given strat and end target.
  /// </summary>
  /// <param name="startTarget"></param>
  /// <param name="endTarget"></param>
  /// <returns></returns>
  float? GetJogSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget);

  /// <summary>
  /// A movement curve should pass itself into tis animatbles' driveres to get all the other curves that
  /// that curve should encompass for relevent information. This may incue neighboring mediaels in a robot
  /// and all of submodels further down the tree, depedning on the driver type.
  /// In standard, this is just a single curve, but it sets the stage for the overlap in all the Bottago driver types.
  /// </summary>
  /// <param name="movementCurve"></param>
  /// <param name="includeSiblingsAndSubanimatables"></param>
  /// <returns></returns>
  List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(
    IMovementCurve movementCurve,
    bool includeSiblingsAndSubanimatables = true);

  /// <summary>
  /// Animatables that share this driver's level in the tree.
  /// </summary>
  List<IAnimatable> GetAllSiblingAnimatables();
  /// <summary>
  /// When includeSiblings is true, siblings and their children are included as well as this
  /// animatable's own sub-animatables.
  /// </summary>
  List<IAnimatable> GetAllSubAnimatables(bool includeSiblings);
  /// <summary>
  /// Expands one target into the matching targets for the sub-animatables, with siblings added when
  /// includeSiblings is true.
  /// </summary>
  List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(
    IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings);
  /// <summary>
  /// When the flag is true, effectors of sub-animatables are included as well as this driver's own.
  /// </summary>
  List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors);
}

/// <summary>
/// A saved pose value for a driver. After JSON loading, RebuildAfterDesierialization must be called
/// to reattach the driver.
/// </summary>
public interface IAnimatableDriverTarget {
  IAnimatableDriver GetAnimatableDriver();

  /// <summary>
  /// similar to json afterLoadDeserializeInitialiationThisClass
  /// </summary>
  /// <param name="driver"></param>
  void RebuildAfterDesierialization(IAnimatableDriver driver);

  /// <summary>
  /// We check for identity using the overrided .Equals, but that's not available outside this library because it
  /// does custom stuff with life cycle calls. This is used in the public methods after the project has been wiped
  /// outsdie this library to double check things haven't been overwritten
  /// </summary>
  /// <param name="other"></param>
  /// <returns></returns>
  bool IsEquivilent(IAnimatableDriverTarget other);
}
