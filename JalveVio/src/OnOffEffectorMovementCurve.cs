/*
 * A single instantaneous on/off switch at a given time. It sends an impulse curve to each attached
 * hardware effector's serial effector. On the view side, it expresses the state to its driver
 * once, either when playback passes its time or when the sequence finishes. Its duration is zero,
 * so within a sequence it ends at its start time.
 */
using BotTangoSerial;
using System.Collections.Generic;
using UnityEngine;


public class OnOffEffectorMovementCurve : IMovementCurve
{
    public IAnimatableDriver animatableDriver { get; protected set; }
    public List<IHardwareEffector> hardwareEffectors { get; protected set; }

    public bool on;
    public float timeInSeconds;

    /// <summary>
    /// Ensures that EvaluateForView and FinishForView together express the state at most once per
    /// curve.
    /// </summary>
    bool expressed;
    public OnOffEffectorMovementCurve(IAnimatableDriver animatableDriver, bool on, float timeInSeconds, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.animatableDriver = animatableDriver;
        this.on = on;

        this.timeInSeconds = timeInSeconds;

        // A null list becomes empty, so no hardware request is sent and HasHardwareEffectors
        // returns false.
        if(hardwareEffectors == null)
        {
            this.hardwareEffectors = new List<IHardwareEffector>();
        }
        else
        {
            this.hardwareEffectors = hardwareEffectors;
        }
    }


    public void TryEnqueueHardwareRequests()
    {
        foreach (IHardwareEffector hardwareEffector in hardwareEffectors)
        {
            ISerialEffector serialEffector = hardwareEffector.GetSerialEffector();

            if (serialEffector != null)
            {
                serialEffector.AddCurve(GetSerialCurve());
            }
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return hardwareEffectors;
    }

    public ISerialCurve GetSerialCurve()
    {
        return new ImpulseCurve(timeInSeconds, on);
    }

    public void EvaluateForView(long playbackTimeInMS)
    {
        float timeInSeconds = playbackTimeInMS / 1000.0f;

        if (this.timeInSeconds <= timeInSeconds && !expressed)
        {
            animatableDriver.ExpressTarget(new OnOffDriverTarget(animatableDriver, on));
            expressed = true;
        }
    }

    public void FinishForView()
    {
        if (!expressed)
        {
            animatableDriver.ExpressTarget(new OnOffDriverTarget(animatableDriver, on));
            expressed = true;
        }
    }

    /// <summary>
    /// The range is half-open: a time equal to startTime counts, and a time equal to endTime does
    /// not.
    /// </summary>
    public bool FallsInRange(float startTime, float endTime)
    {
        if(timeInSeconds >= endTime)
        {
            return false;
        }

        if(timeInSeconds < startTime)
        {
            return false;
        }

        return true;
    }
    public long GetDurrationInMS()
    {
        return 0;
    }

    public float GetStartTimeInSeconds()
    {
        return timeInSeconds;
    }

    public long GetStartTimeInMS()
    {
        return (long)(timeInSeconds * 1000);
    }

    /// <summary>
    /// Makes the time relative to a sequence that begins at the trim point. For example, 2.0
    /// seconds trimmed at 0.5 becomes 1.5.
    /// </summary>
    public void Trim(float startTime, float endTime)
    {
        timeInSeconds -= startTime;
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public bool HasHardwareEffectors()
    {
        return hardwareEffectors.Count > 0;
    }

    /// <summary>
    /// Returns null before the switch time and the switched state from that time on.
    /// </summary>
    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        float timeInSeconds = playbackTimeInMS / 1000.0f;

        if (this.timeInSeconds <= timeInSeconds)
        {
            return new OnOffDriverTarget(animatableDriver, on);
        }

        return null;
    }
}
