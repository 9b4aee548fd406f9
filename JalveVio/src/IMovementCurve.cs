/*
 * Contract for a timed movement curve: start and duration, evaluation at a playback time in ms for
 * the view, trimming to a range, and links to its driver, hardware effectors and serial curve.
 */
using System.Collections.Generic;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;

public interface IMovementCurve {

    float GetStartTimeInSeconds();
    long GetStartTimeInMS();

    long GetDurrationInMS();
    void TryEnqueueHardwareRequests();
    void EvaluateForView(long playbackTimeInMS);
    IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS);
    void FinishForView();
    bool FallsInRange(float startTime, float endTime);
    void Trim(float startTime, float endTime);
    IAnimatableDriver GetAnimatableDriver();
    bool HasHardwareEffectors();
    List<IHardwareEffector> GetHardwareEffectors();

    ISerialCurve GetSerialCurve();
}
