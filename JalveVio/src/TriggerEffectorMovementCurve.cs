/*
 * Models a single trigger at timeInSeconds as a movement curve with zero duration. For hardware it
 * sends an impulse curve at that time to each effector that has a serial effector. For on-screen
 * playback it expresses a trigger target on the driver once, either when playback reaches the time
 * or at finish. For stop motion it returns a target only at that exact time.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggerEffectorMovementCurve : IMovementCurve
{
    public float timeInSeconds;
    public IAnimatableDriver animatableDriver { get; protected set; }
    public List<IHardwareEffector> hardwareEffectors { get; protected set; }

    /// <summary>
    /// Set on the first expression and never cleared in the shown code, so one instance triggers
    /// the driver at most once.
    /// </summary>
    private bool expressed = false;

    #region constructor

    public TriggerEffectorMovementCurve(IAnimatableDriver animatableDriver, float timeInSeconds, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.animatableDriver = animatableDriver;
        this.timeInSeconds = timeInSeconds;

        if (hardwareEffectors == null)
        {
            this.hardwareEffectors = new List<IHardwareEffector>();
        }
        else
        {
            this.hardwareEffectors = hardwareEffectors;
        }
    }

    #endregion constructor

    #region view

    public void TryEnqueueHardwareRequests()
    {
        foreach (IHardwareEffector effector in hardwareEffectors)
        {
            BotTangoSerial.ISerialEffector serialEffector = effector.GetSerialEffector();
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

    public BotTangoSerial.ISerialCurve GetSerialCurve()
    {
        return new BotTangoSerial.ImpulseCurve(timeInSeconds);
    }

    #endregion view


    public void EvaluateForView(long playbackTimeInMS)
    {
        float curveTime = ((float)playbackTimeInMS) / 1000f;

        // Fires on the first evaluation at or after the trigger time; for example, a time of 1.5 s
        // fires at 1500 ms or on any later call.
        if (timeInSeconds <= curveTime && !expressed)
        {
            animatableDriver.ExpressTarget(new TriggerDriverTarget(animatableDriver));
            expressed = true;
        }

    }
    public void FinishForView()
    {
        if (!expressed)
        {
            animatableDriver.ExpressTarget(new TriggerDriverTarget(animatableDriver));
            expressed = true;
        }
    }



    #region baking
    /// <summary>
    /// The range is half-open, so a trigger exactly at endTime falls into the next range.
    /// </summary>
    public bool FallsInRange(float startTime, float endTime)
    {
        if (timeInSeconds >= endTime)
        {
            return false;
        }
        if (timeInSeconds < startTime)
        {
            return false;
        }

        return true;
    }

    public long GetDurrationInMS()
    {
        return 0L;
    }

    public long GetStartTimeInMS()
    {
        // The cast truncates, so 1.2346 s gives 1234 ms.
        return (long)(timeInSeconds * 1000f);
    }

    public float GetStartTimeInSeconds()
    {
        return timeInSeconds;
    }

    /// <summary>
    /// Only shifts the time by startTime, making it relative to the trimmed start; endTime is not
    /// used.
    /// </summary>
    public void Trim(float startTime, float endTime)
    {
        timeInSeconds -= startTime;
    }


    #endregion baking

    #region stop motion

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public bool HasHardwareEffectors()
    {
        return hardwareEffectors.Count > 0;
    }

    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        float curveTime = ((float)playbackTimeInMS) / 1000f;

        // Mathf.Approximately allows only a tiny tolerance, so 1500 ms matches 1.5 s but 1501 ms
        // returns null.
        if (Mathf.Approximately(timeInSeconds, curveTime))
        {
            return new TriggerDriverTarget(animatableDriver);
        }

        return null;
    }


    #endregion stop motion
}
