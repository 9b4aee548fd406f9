/*
 * Drives an audio track's animatable from a millisecond window on the timeline. Each playback time
 * is shifted by workAreaOffset, set by Trim, to a time inside the track, which
 * AudioAnimationTrack.GetDriverTarget turns into a target. EvaluateForView expresses that target,
 * and GetDriverTargetForPlaybackTimeInMS returns it. For hardware, each effector that has a serial
 * effector gets an ImpulseCurve at the start time.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class AudioMovementCurve : IMovementCurve
{
    public AudioAnimationTrack audioAnimationTrack { get; private set; }
    public long startTimeInMS { get; private set; }
    public long durationInMS { get; private set; }
    private List<IHardwareEffector> hardwareEffectors;
    /// <summary>
    /// Seconds cut from the front by the last Trim. They are added back to playback time so trimmed
    /// playback still reads the matching spot in the track.
    /// </summary>
    private float workAreaOffset;

    public AudioMovementCurve(AudioAnimationTrack audioAnimationTrack, long startTime, long duration, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.audioAnimationTrack = audioAnimationTrack;
        this.startTimeInMS = startTime;
        this.durationInMS = duration;

        // A null list becomes an empty one, so the foreach loops and HasHardwareEffectors never
        // see null.
        if (hardwareEffectors == null)
        {
            this.hardwareEffectors = new List<IHardwareEffector>();
        }
        else
        {
            this.hardwareEffectors = hardwareEffectors;
        }
    }

    public void EvaluateForView(long playbackTimeInMS)
    {
        // Nothing is expressed before the start, but there is no upper bound, so times past the
        // end still query the track.
        if (playbackTimeInMS >= (GetStartTimeInMS()))
        {
            // Example: playback at 1000 ms with an offset of 2 s reads the track at 3000 ms,
            // passed on as 3 s.
            long staticTimeInMS = playbackTimeInMS + Convert.ToInt64(workAreaOffset * 1000);
            IAnimatableDriverTarget target = audioAnimationTrack.GetDriverTarget(staticTimeInMS / 1000f);
            if (target != null)
            {
                audioAnimationTrack.animatable.GetAnimatableDriver().ExpressTarget(target);
            }
        }
    }

    public long GetStartTimeInMS()
    {
        return startTimeInMS;
    }

    public float GetStartTimeInSeconds()
    {
        return (float)startTimeInMS / 1000;
    }
    
    public long GetDurrationInMS()
    {
        return durationInMS;
    }

    public void TryEnqueueHardwareRequests()
    {
        foreach (IHardwareEffector effector in hardwareEffectors)
        {
            if (effector.GetSerialEffector() != null)
            {
                effector.GetSerialEffector().AddCurve(GetSerialCurve());
            }
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return hardwareEffectors;
    }

    public BotTangoSerial.ISerialCurve GetSerialCurve()
    {
        // Only the start time in seconds goes to hardware; the duration is not part of the curve.
        return new BotTangoSerial.ImpulseCurve(startTimeInMS / 1000.0f);
    }

    /// <summary>
    /// A curve ending exactly at startTime counts as in range, one starting exactly at endTime does
    /// not; a 1–2 s curve is in range for 2–3 but not for 0–1.
    /// </summary>
    public bool FallsInRange(float startTime, float endTime)
    {
        float thisStartTime = startTimeInMS / 1000f;
        float thisEndTime = (startTimeInMS + durationInMS) / 1000f;

        if (thisStartTime >= endTime)   //if our start is after the desired end, return false
        {
            return false;
        }
        if (thisEndTime < startTime)   //if our end is before the desired start, return false
        { 
            return false;
        }
        return true;
    }

    /// <summary>
    /// Fits the curve into a window that starts at trimStartTime and lasts trimEndTime −
    /// trimStartTime seconds, making times relative to trimStartTime. Example: start 3 s, duration
    /// 4 s, trimmed to 2–5 gives start 1 s and duration 3 − 1 = 2 s, stored as 1000 ms and 2000 ms,
    /// with an offset of 2 s.
    /// </summary>
    public void Trim(float trimStartTime, float trimEndTime)
    {
        workAreaOffset = trimStartTime;

        float newStartTime = startTimeInMS / 1000f;
        float newDuration = durationInMS / 1000f;
        float thisEndTime = newStartTime + newDuration;

        float originalDuration = trimEndTime - trimStartTime;

        newStartTime -= trimStartTime;

        // A curve that began before the window is clamped to the window's start.
        if(newStartTime < 0)
        {
            newStartTime = 0;
        }

        if(thisEndTime > trimEndTime)
        {
            newDuration = originalDuration - newStartTime;
        }
        
        // The duration never exceeds the window length.
        if(newDuration > originalDuration)
        {
            newDuration = originalDuration;
        }

        startTimeInMS = Convert.ToInt64(newStartTime * 1000f);
        durationInMS = Convert.ToInt64(newDuration * 1000f);

    }

    public void FinishForView()
    {
       //do nothing
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return audioAnimationTrack.animatable.GetAnimatableDriver();
    }

    public bool HasHardwareEffectors()
    {
        return hardwareEffectors.Count > 0;
    }

    /// <summary>
    /// Uses the same time mapping as EvaluateForView but skips the start-time check.
    /// </summary>
    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        long staticTimeInMS = playbackTimeInMS + Convert.ToInt64(workAreaOffset * 1000);
        return audioAnimationTrack.GetDriverTarget(staticTimeInMS / 1000f);
    }
}
