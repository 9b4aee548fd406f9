/*
 * Represents one driver's movement as up to three Bezier segments, one per axis, each mapping time
 * in seconds (point X) to a value (point Y). The constructor rounds the endpoints and checks that
 * the axes cover the same span. Time queries read the first non-null of the X, Y and Z curves.
 * GetDriverTargetForPlaybackTimeInMS evaluates each present axis, clamps it to 0–1 and packs the
 * results into a DimensionalMovementDriverTarget, which EvaluateForView and FinishForView hand to
 * the driver. Trim cuts every axis to a window and shifts it to start at zero.
 */
using System.Collections.Generic;
using UnityEngine;
using BotTangoSerial;
using JalveVio.Bottango.Articulation;

public class DimensionalCurvedDriverMovementCurve : IMovementCurve
{
    public IAnimatableDriver animatableDriver { get; protected set; }
    public List<IHardwareEffector> hardwareEffectors { get; protected set; }

    /// <summary>
    /// Each axis curve may be null; a null axis becomes a null value in every target this object
    /// produces.
    /// </summary>
    public BotTangoSerial.BezierCurve bezierCurveX { get; protected set; }
    public BotTangoSerial.BezierCurve bezierCurveY { get; protected set; }
    public BotTangoSerial.BezierCurve bezierCurveZ { get; protected set; }

    //at least one positive movement curve could be null, but not all. they need to have the same time basis
    public DimensionalCurvedDriverMovementCurve(IAnimatableDriver animatableDriver,
                                                    BotTangoSerial.BezierCurve bezierCurveX,
                                                    BotTangoSerial.BezierCurve bezierCurveY,
                                                    BotTangoSerial.BezierCurve bezierCurveZ,
                                                    List<IHardwareEffector> hardwareEffectors = null)
    {
        // When all three axes are null, or when any hardware effector list is passed, the
        // constructor logs and returns before storing anything. Every property then keeps its
        // default of null.
        if (bezierCurveX == null && bezierCurveY == null && bezierCurveZ == null)
        {
            Debug.LogError("Created dimensional movement curve with no beziers");
            return;
        }

        if (hardwareEffectors != null)
        {
            Debug.LogError("Created dimensional movement curve with hardware effectos. This is not supported.");
            return;
        }

        this.animatableDriver = animatableDriver;
        this.bezierCurveX = bezierCurveX;
        this.bezierCurveY = bezierCurveY;
        this.bezierCurveZ = bezierCurveZ;

        //round values to 3 and 4 decimal places
        if (bezierCurveX != null)
        {
            // Rounds times to 3 decimals (whole milliseconds) and values to 4 decimals. The
            // results are written back into the caller's curve objects, since the same references
            // were stored above. For example, a start of (0.516667, 0.123456) becomes (0.517,
            // 0.1235).
            bezierCurveX.Start = new Point((float)System.Math.Round(bezierCurveX.Start.X, 3), (float)System.Math.Round(bezierCurveX.Start.Y, 4));
            bezierCurveX.End = new Point((float)System.Math.Round(bezierCurveX.End.X, 3), (float)System.Math.Round(bezierCurveX.End.Y, 4));
        }

        if (bezierCurveY != null)
        {
            bezierCurveY.Start = new Point((float)System.Math.Round(bezierCurveY.Start.X, 3), (float)System.Math.Round(bezierCurveY.Start.Y, 4));
            bezierCurveY.End = new Point((float)System.Math.Round(bezierCurveY.End.X, 3), (float)System.Math.Round(bezierCurveY.End.Y, 4));
        }

        if (bezierCurveZ != null)
        {
            bezierCurveZ.Start = new Point((float)System.Math.Round(bezierCurveZ.Start.X, 3), (float)System.Math.Round(bezierCurveZ.Start.Y, 4));
            bezierCurveZ.End = new Point((float)System.Math.Round(bezierCurveZ.End.X, 3), (float)System.Math.Round(bezierCurveZ.End.Y, 4));
        }

        if (hardwareEffectors == null)
        {
            this.hardwareEffectors = new List<IHardwareEffector>();
        }
        else
        {
            this.hardwareEffectors = hardwareEffectors;
        }

        // Time spans are compared after the rounding above. A mismatch only logs an error; the
        // curves stay stored.
        bool badCurves = false;
        if (bezierCurveX != null && bezierCurveY != null && (bezierCurveX.Start.X != bezierCurveY.Start.X) && (bezierCurveX.End.X != bezierCurveY.End.X))
        {
            badCurves = true;
        }

        if (bezierCurveX != null && bezierCurveZ != null && (bezierCurveX.Start.X != bezierCurveZ.Start.X) && (bezierCurveX.End.X != bezierCurveZ.End.X))
        {
            badCurves = true;
        }

        if (bezierCurveY != null && bezierCurveZ != null && (bezierCurveY.Start.X != bezierCurveZ.Start.X) && (bezierCurveY.End.X != bezierCurveZ.End.X))
        {
            badCurves = true;
        }

        if (badCurves)
        {
            Debug.LogError("Created dimensional movement curve with time mismatched beziers");
            return;
        }
    }

    /// <summary>
    /// Maps a playback time to per-axis values. For a curve spanning 1.0–2.0 s, 500 ms returns
    /// null, 1500 ms evaluates each axis at 1.5 s, and 2500 ms returns each axis's end value. A
    /// zero-length curve never returns null and always yields its end values.
    /// </summary>
    public IAnimatableDriverTarget GetDriverTargetForPlaybackTimeInMS(long playbackTimeInMS)
    {
        float playbackTimeInSeconds = playbackTimeInMS / 1000.0f;

        if (playbackTimeInSeconds < GetStartTimeInSeconds() && (GetEndTimeInSeconds() - GetStartTimeInSeconds()) > 0.0f)
        {
            return null;
        }

        // X, Y and Z feed minTarget, maxTarget and multiTarget in that order; an axis without a
        // curve stays null.
        float? minTarget = null;
        float? maxTarget = null;
        float? multiTarget = null;

        if ((GetEndTimeInSeconds() - GetStartTimeInSeconds()) > 0.0f && playbackTimeInSeconds <= GetEndTimeInSeconds())
        {
            if (bezierCurveX != null)
            {
                float resultX = bezierCurveX.Evaluate(playbackTimeInSeconds);
                // Clamping keeps each axis within 0–1 whatever value the curve evaluates to.
                resultX = Mathf.Clamp(resultX, 0.0f, 1.0f);
                minTarget = resultX;
            }

            if (bezierCurveY != null)
            {
                float resultY = bezierCurveY.Evaluate(playbackTimeInSeconds);
                resultY = Mathf.Clamp(resultY, 0.0f, 1.0f);
                maxTarget = resultY;
            }

            if (bezierCurveZ != null)
            {
                float resultZ = bezierCurveZ.Evaluate(playbackTimeInSeconds);
                resultZ = Mathf.Clamp(resultZ, 0.0f, 1.0f);
                multiTarget = resultZ;
            }
        }
        else
        {
            //sample, but at end of curve
            if (bezierCurveX != null)
            {
                float resultX = bezierCurveX.End.Y;
                resultX = Mathf.Clamp(resultX, 0.0f, 1.0f);
                minTarget = resultX;
            }

            if (bezierCurveY != null)
            {
                float resultY = bezierCurveY.End.Y;
                resultY = Mathf.Clamp(resultY, 0.0f, 1.0f);
                maxTarget = resultY;
            }

            if (bezierCurveZ != null)
            {
                float resultZ = bezierCurveZ.End.Y;
                resultZ = Mathf.Clamp(resultZ, 0.0f, 1.0f);
                multiTarget = resultZ;
            }
        }
        
        return new DimensionalMovementDriverTarget(animatableDriver, minTarget, maxTarget, multiTarget);
    }

    /// <summary>
    /// Times before the start are ignored, so the driver keeps its previous target until this curve
    /// begins.
    /// </summary>
    public void EvaluateForView(long playbackTimeInMS)
    {
        if (playbackTimeInMS >= GetStartTimeInMS())
        {
            IAnimatableDriverTarget sampleTarget = GetDriverTargetForPlaybackTimeInMS(playbackTimeInMS);

            if (sampleTarget != null)
            {
                animatableDriver.ExpressTarget(sampleTarget);
            }
        }
    }

    /// <summary>
    /// Expresses the clamped end value of every present axis, regardless of the current playback
    /// time.
    /// </summary>
    public void FinishForView()
    {
        float? minTarget = null;
        float? maxTarget = null;
        float? multiTarget = null;
        if (bezierCurveX != null)
        {
            float resultX = bezierCurveX.End.Y;
            resultX = Mathf.Clamp(resultX, 0.0f, 1.0f);
            minTarget = resultX;
        }

        if (bezierCurveY != null)
        {
            float resultY = bezierCurveY.End.Y;
            resultY = Mathf.Clamp(resultY, 0.0f, 1.0f);
            maxTarget = resultY;
        }

        if (bezierCurveZ != null)
        {
            float resultZ = bezierCurveZ.End.Y;
            resultZ = Mathf.Clamp(resultZ, 0.0f, 1.0f);
            multiTarget = resultZ;
        }

        animatableDriver.ExpressTarget(new DimensionalMovementDriverTarget(animatableDriver, minTarget, maxTarget, multiTarget));
    }

    /// <summary>
    /// Duration comes from the first non-null axis and is truncated to whole milliseconds; a
    /// negative span yields 0. For example, 1.0 to 1.5 s gives 500.
    /// </summary>
    public long GetDurrationInMS()
    {
        float durration = 0.0f;
        if (bezierCurveX != null)
        {
            durration = bezierCurveX.End.X - bezierCurveX.Start.X;
        }
        else if (bezierCurveY != null)
        {
            durration = bezierCurveY.End.X - bezierCurveY.Start.X;
        }
        else
        {
            durration = bezierCurveZ.End.X - bezierCurveZ.Start.X;
        }

        if (durration < 0.0f)
        {
            return 0;
        }

        return (long)(durration * 1000.0f);
    }

    /// <summary>
    /// Start and end times come from the first non-null axis, which relies on all axes sharing one
    /// span.
    /// </summary>
    public float GetStartTimeInSeconds()
    {
        if (bezierCurveX != null)
        {
            return bezierCurveX.Start.X;
        }
        else if (bezierCurveY != null)
        {
            return bezierCurveY.Start.X;
        }
        else
        {
            return bezierCurveZ.Start.X;
        }
    }

    float GetEndTimeInSeconds()
    {
        if (bezierCurveX != null)
        {
            return bezierCurveX.End.X;
        }
        else if (bezierCurveY != null)
        {
            return bezierCurveY.End.X;
        }
        else
        {
            return bezierCurveZ.End.X;
        }
    }

    /// <summary>
    /// Truncates toward zero, so 1.2345 s becomes 1234 ms.
    /// </summary>
    public long GetStartTimeInMS()
    {
        return (long)(GetStartTimeInSeconds() * 1000.0f);
    }

    public void TryEnqueueHardwareRequests()
    {
        if (HasHardwareEffectors())
        {
            Debug.LogError("Dimensional movement curves don't support HW effectors currently. ");
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors()
    {
        return hardwareEffectors;
    }

    public ISerialCurve GetSerialCurve()
    {
        return null;
    }

    /// <summary>
    /// Overlap test against a window: a curve starting exactly at endTime is excluded, while one
    /// ending exactly at startTime is included. For a 2–3 s window, a 1–2 s curve matches and a 3–4
    /// s curve does not.
    /// </summary>
    public bool FallsInRange(float startTime, float endTime)
    {
        if (GetStartTimeInSeconds() >= endTime)
        {
            return false;
        }

        if (GetEndTimeInSeconds() < startTime)
        {
            return false;
        }

        return true;
    }

    //this should really be used by playback session only, as it will break view mode in unexpected ways
    public void Trim(float startTime, float endTime)
    {
        if (bezierCurveX != null)
        {
            bezierCurveX = TrimCurve(startTime, endTime, bezierCurveX);
        }
        if (bezierCurveY != null)
        {
            bezierCurveY = TrimCurve(startTime, endTime, bezierCurveY);
        }
        if (bezierCurveZ != null)
        {
            bezierCurveZ = TrimCurve(startTime, endTime, bezierCurveZ);
        }
    }

    /// <summary>
    /// Keeps only the part of the curve inside [startTime, endTime] and shifts it so startTime
    /// becomes 0. For example, a 1–3 s curve trimmed to 2–2.5 s is bisected at 2 (keep right), then
    /// at 2.5 (keep left), then shifted to 0–0.5 s. If startTime is before the curve, no cut is
    /// made and the start moves later: 1–3 s with a 0.5–4 s window becomes 0.5–2.5 s.
    /// </summary>
    private BotTangoSerial.BezierCurve TrimCurve(float startTime, float endTime, BotTangoSerial.BezierCurve bezierCurve)
    {
        if (startTime > bezierCurve.Start.X)
        {
            //bisect and swap in
            BotTangoSerial.BezierCurve leftCurveX, rightCurveX;
            bezierCurve.Bisect(startTime, out leftCurveX, out rightCurveX);
            bezierCurve = rightCurveX;
        }

        if (endTime < bezierCurve.End.X)
        {
            //bisect and swap in
            BotTangoSerial.BezierCurve leftCurveX, rightCurveX;
            bezierCurve.Bisect(endTime, out leftCurveX, out rightCurveX);
            bezierCurve = leftCurveX;
        }

        //move to zero start
        bezierCurve.Start = new Point(bezierCurve.Start.X - startTime, bezierCurve.Start.Y);
        // Only the endpoints move; the control points are offsets from them (see
        // CubicCurveToBezierCurve), so the segment keeps its shape.
        bezierCurve.End = new Point(bezierCurve.End.X - startTime, bezierCurve.End.Y);

        return bezierCurve;
    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public bool HasHardwareEffectors()
    {
        return hardwareEffectors != null && hardwareEffectors.Count > 0;
    }

    public override string ToString()
    {
        // Casts the driver's animatable to Part for its Name, then appends the start and end (time
        // and value) of each present axis.
        string returnString = (animatableDriver.GetAnimatable() as Part).Name + " ";
        if (bezierCurveX != null)
        {
            returnString += "beginX: ";
            returnString += bezierCurveX.Start.X.ToString() + " " + bezierCurveX.Start.Y.ToString();
            returnString += " endX: ";
            returnString += bezierCurveX.End.X.ToString() + " " + bezierCurveX.End.Y.ToString();
        }

        if (bezierCurveY != null)
        {
            returnString += " beginY: ";
            returnString += bezierCurveY.Start.X.ToString() + " " + bezierCurveY.Start.Y.ToString();
            returnString += " endY: ";
            returnString += bezierCurveY.End.X.ToString() + " " + bezierCurveY.End.Y.ToString();
        }

        if (bezierCurveZ != null)
        {
            returnString += " beginZ: ";
            returnString += bezierCurveZ.Start.X.ToString() + " " + bezierCurveZ.Start.Y.ToString();
            returnString += " endZ: ";
            returnString += bezierCurveZ.End.X.ToString() + " " + bezierCurveZ.End.Y.ToString();
        }

        return returnString;
    }
}
