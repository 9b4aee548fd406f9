/*
 * Moves one animatable driver along a Bezier curve whose X values are times in seconds and whose
 * evaluated value is the driver's target. Views call EvaluateForView as playback advances and
 * FinishForView to land on the end value. GetDriverTargetForPlaybackTimeInMS computes a target
 * without expressing it. The same curve object is what hardware effectors receive, and Trim cuts
 * and shifts it for a time window.
 */
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class CurvedDriverMovementCurve : IMovementCurve
{
    public IAnimatableDriver animatableDriver { get; protected set; }
    public List<IHardwareEffector> hardwareEffectors { get; protected set; }
    public BotTangoSerial.BezierCurve bezierCurve { get; protected set; }

    public CurvedDriverMovementCurve(IAnimatableDriver animatableDriver, BotTangoSerial.BezierCurve bezierCurve, List<IHardwareEffector> hardwareEffectors = null)
    {
        this.animatableDriver = animatableDriver;
        this.bezierCurve = new BotTangoSerial.BezierCurve(bezierCurve);

        bezierCurve.Start = new BotTangoSerial.Point((float)Math.Round(bezierCurve.Start.X, 3), (float)Math.Round(bezierCurve.Start.Y, 4));
        bezierCurve.End = new BotTangoSerial.Point((float)Math.Round(bezierCurve.End.X, 3), (float)Math.Round(bezierCurve.End.Y, 4));

        if (hardwareEffectors == null)
        {
            this.hardwareEffectors = new List<IHardwareEffector>();
        }
        else
        {
            this.hardwareEffectors = hardwareEffectors;
        }
    }

    /// <summary>
    /// Before Start.X nothing is expressed, so the driver keeps its last value. From End.X on, it
    /// holds End.Y, and in between the curve is evaluated. A curve whose length is zero or negative
    /// expresses End.Y at any time.
    /// </summary>
    public void EvaluateForView(long playbackTimeInMS)
    {
        float playbackTimeS = (float)playbackTimeInMS / 1000f;

        if (playbackTimeS >= bezierCurve.Start.X || bezierCurve.End.X - bezierCurve.Start.X <= 0)
        {
            if (bezierCurve.End.X - bezierCurve.Start.X > 0)
            {
                if (playbackTimeS >= bezierCurve.End.X)
                {
                    animatableDriver.ExpressTarget(new MovementDriverTarget(animatableDriver, bezierCurve.End.Y));
                }
                else
                {
                    // The result is clamped to 0–1: a value of 1.2 becomes 1, and −0.1 becomes 0.
                    float percentage = bezierCurve.Evaluate(playbackTimeS);
                    percentage = Mathf.Clamp(percentage, 0f, 1f);
                    animatableDriver.ExpressTarget(new MovementDriverTarget(animatableDriver, percentage));
                }
            }
            else
            {
                animatableDriver.ExpressTarget(new MovementDriverTarget(animatableDriver, bezierCurve.End.Y));
            }
        }
    }

    public void FinishForView()
    {
        animatableDriver.ExpressTarget(new MovementDriverTarget(animatableDriver, bezierCurve.End.Y));
    }

    /// <summary>
    /// A negative length gives 0. Start.X 1.5 and End.X 3.25 give 1750 ms, and the cast drops any
    /// fraction of a millisecond.
    /// </summary>
    public long GetDurrationInMS()
    {
        float delta = bezierCurve.End.X - bezierCurve.Start.X;
        if(delta < 0)
        {
            return 0;
        }
        return (long)(delta * 1000);
    }

    public long GetStartTimeInMS()
    {
        return (long)(bezierCurve.Start.X * 1000);
    }

    public float GetStartTimeInSeconds()
    {
        return bezierCurve.Start.X;
    }

    /// <summary>
    /// Effectors get the curve in list order. Reaching a Motor whose synchronized flag is false
    /// ends the loop, so that motor and every effector after it get nothing on this call.
    /// </summary>
    public void TryEnqueueHardwareRequests()
    {
        foreach (IHardwareEffector effector in hardwareEffectors)
        {
            if (effector is Motor)
            {
                if(!(effector as Motor).synchronized)
                {
                    break;
                }
            }

            if (effector.GetSerialEffector() != null)
            {
                effector.GetSerialEffector().AddCurve(bezierCurve);
            }
        }
    }
    
    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return hardwareEffectors;
    }

    public BotTangoSerial.ISerialCurve GetSerialCurve()
    {
        return bezierCurve;
    }

    /// <summary>
    /// A curve ending exactly at startTime is in range; one starting exactly at endTime is not.
    /// </summary>
    public bool FallsInRange(float startTime, float endTime)
    {
        if (bezierCurve.Start.X >= endTime) //if our start is after the desired end, return false
        {
            return false;
        }
        if (bezierCurve.End.X < startTime) //if our end is before the desired start, return false
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Cuts the curve to the startTime–endTime window, then shifts its end points so that time 0 is
    /// startTime. Example: a 1–4 s curve trimmed to 2–3 keeps the piece after 2, then the piece
    /// before 3, and ends as 0–1 s.
    /// </summary>
    public void Trim(float startTime, float endTime)
    {
        if (startTime > bezierCurve.Start.X)
        {
            BotTangoSerial.BezierCurve bisectA;
            BotTangoSerial.BezierCurve bisectB;
            bezierCurve.Bisect(startTime, out bisectA, out bisectB);
            bezierCurve = bisectB;
        }

        if (endTime < bezierCurve.End.X)
        {
            BotTangoSerial.BezierCurve bisectA;
            BotTangoSerial.BezierCurve bisectB;
            bezierCurve.Bisect(endTime, out bisectA, out bisectB);
            bezierCurve = bisectA;
        }

        // The shift runs after both cuts because the second Bisect compares endTime against
        // unshifted times.
        bezierCurve.Start =
            new BotTangoSerial.Point(bezierCurve.Start.X - startTime, bezierCurve.Start.Y);
        bezierCurve.End =
            new BotTangoSerial.Point(bezierCurve.End.X - startTime, bezierCurve.End.Y);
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
    /// Because &amp;&amp; binds tighter than ||, a curve of positive length returns null outside
    /// Start.X–End.X. A curve of zero or negative length always returns End.Y.
    /// </summary>
    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        float playbackTimeS = (float)playbackTimeInMS / 1000f;

        if (playbackTimeS >= bezierCurve.Start.X && playbackTimeS <= bezierCurve.End.X 
            || bezierCurve.End.X - bezierCurve.Start.X <= 0)
        {
            if (bezierCurve.End.X - bezierCurve.Start.X > 0)
            {       
                float percentage = bezierCurve.Evaluate(playbackTimeS);
                percentage = Mathf.Clamp(percentage, 0f, 1f);
                return new MovementDriverTarget(animatableDriver, percentage);                
            }
            else
            {
                return new MovementDriverTarget(animatableDriver, bezierCurve.End.Y);                
            }
        }
        return null;
    }

    /// <summary>
    /// Formats the part name and both end points to three decimals.
    /// </summary>
    public override string ToString()
    {
        return ((animatableDriver.GetAnimatable() as Part).Name + " " +
            "begin: " + bezierCurve.Start.X.ToString("f3") + " " + bezierCurve.Start.Y.ToString("f3")
            + " end: " + bezierCurve.End.X.ToString("f3") + " " + bezierCurve.End.Y.ToString("f3"));
    }
}
