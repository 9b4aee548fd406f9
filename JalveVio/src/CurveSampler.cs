/*
 * Converts a movement curve into fitted Bezier segments for each driver it affects.
 * GetSampledCurvesForMovementCurve handles a zero-length curve by building step curves straight
 * away. Otherwise it registers an empty sample list per driver, walks the curve at a fixed rate
 * through SampleForTime, and hands each driver's samples to ConvertSamplesToCurves. That method
 * fits the points with burningmime's CurveFit and converts each segment through
 * CubicCurveToBezierCurve. For three-axis targets it also aligns segment boundaries across the
 * axes with SplitCurvesForTimePoints. The allSamples dictionary is the state shared between the
 * sampling and conversion steps.
 */
using System.Collections.Generic;
using UnityEngine;
using burningmime.curves;
using BotTangoSerial;

/// <summary>
/// Takes an animatable driver and a Vector2's worth of samples over time and turns it into a series of curves. Currently only samples at even times are supported.
/// </summary>
public class CurveSampler
{
    /// <summary>
    /// One captured moment: the sample time in seconds, kept unrounded, and the sub-target the
    /// movement curve resolved to for one driver at that time.
    /// </summary>
    private class Sample
    {
        public float time;
        public IAnimatableDriverTarget driverTarget;

        public Sample(float time, IAnimatableDriverTarget driverTarget)
        {
            this.time = time;
            this.driverTarget = driverTarget;
        }
    }

    /// <summary>
    /// Sampling rate for the whole movement; at 60, consecutive samples sit 1/60 s, about 16.67 ms,
    /// apart.
    /// </summary>
    private const int SAMPLES_PER_SECOND = 60;
    /// <summary>
    /// Error tolerance handed to every CurveFit.Fit call, measured in the plane of the fitted
    /// points, which is time in seconds against movement value.
    /// </summary>
    private const float CURVE_FIT_ERROR = 0.01f;
    private IAnimatableDriver driver;
    /// <summary>
    /// Maps each driver to the samples gathered for it. Keys are added before sampling, and
    /// SampleForTime indexes it directly. It is never cleared, so keys from earlier calls on the
    /// same instance remain.
    /// </summary>
    private Dictionary<IAnimatableDriver, List<Sample>> allSamples = new Dictionary<IAnimatableDriver, List<Sample>>();
    private IMovementCurve movementCurve;//for read only

    public CurveSampler(IAnimatableDriver driver, IMovementCurve movementCurve)
    {
        this.driver = driver;
        this.movementCurve = movementCurve;
    }

    public List<IMovementCurve> GetSampledCurvesForMovementCurve()
    {
        List<IMovementCurve> returnedCurves = new List<IMovementCurve>();

        float durationInSeconds = (float)movementCurve.GetDurrationInMS() / 1000f;
        // Whole samples that fit in the duration: for 1500 ms this is floor(60 × 1.5) = 90, and
        // for 1510 ms it is floor(90.6) = 90.
        long numSamples = (long)Mathf.Floor(SAMPLES_PER_SECOND * durationInSeconds);
        float startTimeSeconds = (float)movementCurve.GetStartTimeInMS() / 1000f;
        // True only when 60 × duration is approximately a whole number. For 1500 ms the remainder
        // is 0, so after the 90 regular samples (start + 0 through start + 89/60 s) the end time
        // start + 1.5 s is sampled too. For 1510 ms the remainder is 0.6, and the last sample
        // stays at start + 89/60 s.
        bool closeTheLoop = Mathf.Approximately(SAMPLES_PER_SECOND * durationInSeconds - numSamples, 0.0f);

        float intervalTime = 1.0f / SAMPLES_PER_SECOND;

        //special case for a simple start new entirely new target
        if (movementCurve.GetDurrationInMS() == 0)
        {
            // The duration is zero here, so this asks for the target at the start time itself.
            IAnimatableDriverTarget checkForStartTime = movementCurve.GetDriverTargetForPlaybackTimeInMS(movementCurve.GetStartTimeInMS() + movementCurve.GetDurrationInMS());

            if (checkForStartTime != null)
            {
                // Each resulting sub-target becomes a step whose start and end points share the
                // same time. The start value is the driver's current target, the end value is the
                // new target, and both control offsets are zero.
                List<IAnimatableDriverTarget> finalTargets = driver.GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(checkForStartTime, true);
                float startTime = (float)movementCurve.GetStartTimeInSeconds();

                for (int i = 0; i < finalTargets.Count; i++)
                {
                    if (finalTargets[i] is MovementDriverTarget)
                    {
                        Point startingPoint = new Point(startTime, (((finalTargets[i].GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement)));
                        Point endingPoint = new Point(startTime, ((finalTargets[i] as MovementDriverTarget).targetMovement));
                        Point startConrtol = new Point(0, 0);
                        Point endControl = new Point(0, 0);
                        returnedCurves.Add(new CurvedDriverMovementCurve(finalTargets[i].GetAnimatableDriver(),
                                                        new BotTangoSerial.BezierCurve(startingPoint, startConrtol, endingPoint, endControl),
                                                        finalTargets[i].GetAnimatableDriver().GetHardwareEffectors(false)));
                    }
                    else if (finalTargets[i] is DimensionalMovementDriverTarget)
                    {
                        DimensionalMovementDriverTarget target = finalTargets[i] as DimensionalMovementDriverTarget;

                        BezierCurve thisCurveX = null;
                        if (target.targetMovementX != null)
                        {
                            // GetValueOrDefault reads 0 when the driver's current target has no X
                            // value, while the new target's X is read with .Value only inside the
                            // null check above.
                            Point startingPoint = new Point(startTime, (((finalTargets[i].GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget).targetMovementX.GetValueOrDefault())));
                            Point endingPoint = new Point(startTime, ((finalTargets[i] as DimensionalMovementDriverTarget).targetMovementX.Value));
                            Point startConrtol = new Point(0, 0);
                            Point endControl = new Point(0, 0);
                            thisCurveX = new BotTangoSerial.BezierCurve(startingPoint, startConrtol, endingPoint, endControl);
                        }

                        BezierCurve thisCurveY = null;
                        if (target.targetMovementY != null)
                        {
                            Point startingPoint = new Point(startTime, (((finalTargets[i].GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget).targetMovementY.GetValueOrDefault())));
                            Point endingPoint = new Point(startTime, ((finalTargets[i] as DimensionalMovementDriverTarget).targetMovementY.Value));
                            Point startConrtol = new Point(0, 0);
                            Point endControl = new Point(0, 0);
                            thisCurveY = new BotTangoSerial.BezierCurve(startingPoint, startConrtol, endingPoint, endControl);
                        }

                        BezierCurve thisCurveZ = null;
                        if (target.targetMovementZ != null)
                        {
                            Point startingPoint = new Point(startTime, (((finalTargets[i].GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget).targetMovementZ.GetValueOrDefault())));
                            Point endingPoint = new Point(startTime, ((finalTargets[i] as DimensionalMovementDriverTarget).targetMovementZ.Value));
                            Point startConrtol = new Point(0, 0);
                            Point endControl = new Point(0, 0);
                            thisCurveZ = new BotTangoSerial.BezierCurve(startingPoint, startConrtol, endingPoint, endControl);
                        }

                        // Axes with no value in the new target stay null; if all three are null,
                        // the DimensionalCurvedDriverMovementCurve constructor logs an error.
                        returnedCurves.Add(new DimensionalCurvedDriverMovementCurve(finalTargets[i].GetAnimatableDriver(),
                                                        thisCurveX, thisCurveY, thisCurveZ,
                                                        target.GetAnimatableDriver().GetHardwareEffectors(false)));
                    }
                    else
                    {
                        Debug.LogError("I don't know how to turn that kind of sample into curves yet!");
                        // An unsupported target type ends the whole call with null, and the curves
                        // already collected in returnedCurves are not returned.
                        return null;
                    }
                }
            }
            return returnedCurves;
        }

        // Each sub-animatable's driver, and the drivers of its siblings, get an empty sample list
        // before sampling starts. This is needed because SampleForTime indexes allSamples
        // directly, so every target it meets must already have a key.
        List<IAnimatable> affectedAnimatables = driver.GetAllSubAnimatables(false);

        //create list of all samples
        for (int i = 0; i < affectedAnimatables.Count; i++)
        {
            // A driver that is already present only logs a warning and keeps its existing list. It
            // may have been registered as a sibling earlier in this loop or by an earlier call.
            if (allSamples.ContainsKey(affectedAnimatables[i].GetAnimatableDriver()))
            {
                Debug.LogWarning("Trying to sample an animatable twice... weighting hasn't been figured out yet");
            }
            else
            {
                allSamples.Add(affectedAnimatables[i].GetAnimatableDriver(), new List<Sample>());
                List<IAnimatable> siblingAnimatables = affectedAnimatables[i].GetAnimatableDriver().GetAllSiblingAnimatables();
                foreach (IAnimatable siblingAnimatable in siblingAnimatables)
                {
                    if (!allSamples.ContainsKey(siblingAnimatable.GetAnimatableDriver()))
                    {
                        allSamples.Add(siblingAnimatable.GetAnimatableDriver(), new List<Sample>());
                    }
                }
            }


        }

        //sample, populating the sample lists for each animatable
        for (int i = 0; i < numSamples; i++)
        {
            // Sample i lands at start + i/60 s; for a start of 2000 ms, sample 3 is at 2.05 s.
            SampleForTime(startTimeSeconds + intervalTime * i);
        }

        //force the end point to also be sampled
        if (closeTheLoop)
        {
            SampleForTime(startTimeSeconds + (float)movementCurve.GetDurrationInMS() / 1000.0f);
        }

        //take sampled points and convert them to curves
        foreach (IAnimatableDriver thisDriver in allSamples.Keys)
        {
            // A driver that got no samples yields an empty list from ConvertSamplesToCurves and
            // adds nothing. Curves are appended in the dictionary's enumeration order.
            returnedCurves.AddRange(ConvertSamplesToCurves(allSamples[thisDriver]));
        }

        return returnedCurves;
    }

    private void SampleForTime(float timeInSeconds)
    {
        // Rounds to the nearest millisecond before querying, so 1/60 s (16.67 ms) becomes 17 ms,
        // while the stored Sample keeps the unrounded seconds value.
        float playbackTimeInMS = Mathf.Round(timeInSeconds * 1000.0f);
        IAnimatableDriverTarget currentTarget = movementCurve.GetDriverTargetForPlaybackTimeInMS((long)playbackTimeInMS);
        // A null target records nothing for this time, leaving a gap in every driver's sample
        // list.
        if (currentTarget != null)
        {
            List<IAnimatableDriverTarget> finalTargets = driver.GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(currentTarget, true);

            for (int targetIndex = 0; targetIndex < finalTargets.Count; targetIndex++)
            {
                IAnimatableDriverTarget thisTarget = finalTargets[targetIndex];
                // Throws KeyNotFoundException if a target's driver was not registered by the setup
                // loop in GetSampledCurvesForMovementCurve.
                allSamples[thisTarget.GetAnimatableDriver()].Add(new Sample(timeInSeconds, thisTarget));
            }
        }
    }

    /// <summary>
    /// Fits one driver's samples into curves. The first sample's target type picks the branch, so
    /// every sample in the list is treated as that type. An empty list returns an empty result, and
    /// an unsupported type returns null.
    /// </summary>
    private List<IMovementCurve> ConvertSamplesToCurves(List<Sample> samplesToConvert)
    {
        List<IMovementCurve> returnedCurves = new List<IMovementCurve>();

        if (samplesToConvert.Count > 0)
        {
            if (samplesToConvert[0].driverTarget is MovementDriverTarget)
            {
                List<Vector2> fitSamples = new List<Vector2>();
                for (int p = 0; p < samplesToConvert.Count; p++)
                {
                    // Points are (time in seconds, movement value), so the fitted curves run along
                    // time on their X axis.
                    fitSamples.Add(new Vector2(samplesToConvert[p].time, (samplesToConvert[p].driverTarget as MovementDriverTarget).targetMovement));
                }

                // Each returned segment becomes one CurvedDriverMovementCurve for the first
                // sample's driver, in the order Fit returned them.
                burningmime.curves.CubicBezier[] workingFitCurves = burningmime.curves.CurveFit.Fit(fitSamples, CURVE_FIT_ERROR);
                IAnimatableDriver dirver = samplesToConvert[0].driverTarget.GetAnimatableDriver();

                for (int p = 0; p < workingFitCurves.Length; p++)
                {
                    returnedCurves.Add(new CurvedDriverMovementCurve(dirver,
                                                                        CubicCurveToBezierCurve(workingFitCurves[p]),
                                                                        dirver.GetHardwareEffectors(false)));
                }
            }
            else if (samplesToConvert[0].driverTarget is DimensionalMovementDriverTarget)
            {
                // Each axis gets its own point list holding only the samples where that axis had a
                // value, so the axes are fitted and segmented independently.
                List<Vector2> fitSampleX = new List<Vector2>();
                List<Vector2> fitSampleY = new List<Vector2>();
                List<Vector2> fitSampleZ = new List<Vector2>();

                IAnimatableDriver driver = samplesToConvert[0].driverTarget.GetAnimatableDriver();

                //pack dimensions when we can
                for (int p = 0; p < samplesToConvert.Count; p++)
                {
                    DimensionalMovementDriverTarget target = samplesToConvert[p].driverTarget as DimensionalMovementDriverTarget;

                    if (target.targetMovementX != null)
                    {
                        fitSampleX.Add(new Vector2(samplesToConvert[p].time, target.targetMovementX.Value));
                    }

                    if (target.targetMovementY != null)
                    {
                        fitSampleY.Add(new Vector2(samplesToConvert[p].time, target.targetMovementY.Value));
                    }

                    if (target.targetMovementZ != null)
                    {
                        fitSampleZ.Add(new Vector2(samplesToConvert[p].time, target.targetMovementZ.Value));
                    }
                }

                //turn samples into curves
                burningmime.curves.CubicBezier[] workingFitCurvesX = fitSampleX.Count > 0 ? burningmime.curves.CurveFit.Fit(fitSampleX, CURVE_FIT_ERROR) : null;
                // An axis with no points is not fitted and stays null, which leaves that axis null
                // in every paired curve built below.
                burningmime.curves.CubicBezier[] workingFitCurvesY = fitSampleY.Count > 0 ? burningmime.curves.CurveFit.Fit(fitSampleY, CURVE_FIT_ERROR) : null;
                burningmime.curves.CubicBezier[] workingFitCurvesZ = fitSampleZ.Count > 0 ? burningmime.curves.CurveFit.Fit(fitSampleZ, CURVE_FIT_ERROR) : null;

                //convert curves to bottango format
                List<BotTangoSerial.BezierCurve> workingFitCurvesXBotTango = new List<BotTangoSerial.BezierCurve>();
                // Each fitted segment is converted to relative-control form; a null fit leaves its
                // list empty.
                if (workingFitCurvesX != null)
                {
                    for (int p = 0; p < workingFitCurvesX.Length; p++)
                    {
                        workingFitCurvesXBotTango.Add(CubicCurveToBezierCurve(workingFitCurvesX[p]));
                    }
                }

                List<BotTangoSerial.BezierCurve> workingFitCurvesYBotTango = new List<BotTangoSerial.BezierCurve>();
                if (workingFitCurvesY != null)
                {
                    for (int p = 0; p < workingFitCurvesY.Length; p++)
                    {
                        workingFitCurvesYBotTango.Add(CubicCurveToBezierCurve(workingFitCurvesY[p]));
                    }
                }

                List<BotTangoSerial.BezierCurve> workingFitCurvesZBotTango = new List<BotTangoSerial.BezierCurve>();
                if (workingFitCurvesZ != null)
                {
                    for (int p = 0; p < workingFitCurvesZ.Length; p++)
                    {
                        workingFitCurvesZBotTango.Add(CubicCurveToBezierCurve(workingFitCurvesZ[p]));
                    }
                }

                //find out what the time points are, to split the dimenions independently if needed
                List<float> timeStampts = new List<float>();


                // Every segment start except the first marks a point where that axis changes
                // segment; the first is skipped because it is the start of that axis's whole run,
                // not a break. Collecting these from all axes, deduplicated and then sorted, gives
                // the cut points every axis must share.
                for (int p = 0; p < workingFitCurvesXBotTango.Count; p++)
                {
                    if (p != 0)
                    {
                        if (!timeStampts.Contains(workingFitCurvesXBotTango[p].Start.X))
                        {
                            timeStampts.Add(workingFitCurvesXBotTango[p].Start.X);
                        }
                    }
                }

                for (int p = 0; p < workingFitCurvesYBotTango.Count; p++)
                {
                    if (p != 0)
                    {
                        if (!timeStampts.Contains(workingFitCurvesYBotTango[p].Start.X))
                        {
                            timeStampts.Add(workingFitCurvesYBotTango[p].Start.X);
                        }
                    }
                }

                for (int p = 0; p < workingFitCurvesZBotTango.Count; p++)
                {
                    if (p != 0)
                    {
                        if (!timeStampts.Contains(workingFitCurvesZBotTango[p].Start.X))
                        {
                            timeStampts.Add(workingFitCurvesZBotTango[p].Start.X);
                        }
                    }
                }
                timeStampts.Sort();



                // After splitting, every axis has a segment boundary at each collected time. For
                // example, X segments [0, 0.5] and [0.5, 1] and Y segments [0, 0.3] and [0.3, 1]
                // give cut points 0.3 and 0.5. Both axes then become [0, 0.3], [0.3, 0.5] and
                // [0.5, 1].
                List<BotTangoSerial.BezierCurve> splitXCurves = SplitCurvesForTimePoints(workingFitCurvesXBotTango, timeStampts);
                List<BotTangoSerial.BezierCurve> splitYCurves = SplitCurvesForTimePoints(workingFitCurvesYBotTango, timeStampts);
                List<BotTangoSerial.BezierCurve> splitZCurves = SplitCurvesForTimePoints(workingFitCurvesZBotTango, timeStampts);


                //pair the curves up together
                int count = splitXCurves.Count;
                // count is the length of the longest axis list; an empty axis contributes null to
                // every pairing.
                if (splitYCurves.Count > count)
                {
                    count = splitYCurves.Count;
                }
                if (splitZCurves.Count > count)
                {
                    count = splitZCurves.Count;
                }


                // Segments are paired by index, so the split lists are expected to line up one to
                // one in time. Each trio becomes one DimensionalCurvedDriverMovementCurve for this
                // driver.
                for (int p = 0; p < count; p++)
                {
                    BotTangoSerial.BezierCurve thisXCurve = null;
                    if (splitXCurves.Count > 0)
                    {
                        thisXCurve = splitXCurves[p];
                    }

                    BotTangoSerial.BezierCurve thisYCurve = null;
                    if (splitYCurves.Count > 0)
                    {
                        thisYCurve = splitYCurves[p];
                    }

                    BotTangoSerial.BezierCurve thisZCurve = null;
                    if (splitZCurves.Count > 0)
                    {
                        thisZCurve = splitZCurves[p];
                    }

                    returnedCurves.Add(new DimensionalCurvedDriverMovementCurve(driver,
                                                                        thisXCurve, thisYCurve, thisZCurve,
                                                                        driver.GetHardwareEffectors(false)));
                }
            }
            else
            {
                Debug.LogError("I don't know how to turn that kind of sample into curves yet!");
                return null;
            }

        }

        return returnedCurves;
    }

    /// <summary>
    /// Converts absolute control points to offsets: the start control relative to p0 and the end
    /// control relative to p3. For example, p0 (0, 0), p1 (0.1, 0.2), p2 (0.4, 0.9) and p3 (0.5, 1)
    /// give a start offset of (0.1, 0.2) and an end offset of (-0.1, -0.1).
    /// </summary>
    private BotTangoSerial.BezierCurve CubicCurveToBezierCurve(burningmime.curves.CubicBezier bezier)
    {
        Point startPoint = new Point(bezier.p0.x, bezier.p0.y);
        Point startRelativeControlPoint = new Point(bezier.p1.x - bezier.p0.x, bezier.p1.y - bezier.p0.y);

        Point endRelativeControlPoint = new Point(bezier.p2.x - bezier.p3.x, bezier.p2.y - bezier.p3.y);
        Point endPoint = new Point(bezier.p3.x, bezier.p3.y);

        return new BezierCurve(startPoint, startRelativeControlPoint, endPoint, endRelativeControlPoint);
    }

    //cuves are guarnateed contigious
    private List<BotTangoSerial.BezierCurve> SplitCurvesForTimePoints(List<BotTangoSerial.BezierCurve> curves, List<float> bisectTimePoints)
    {
        // Cuts the curves at each time point that lies strictly inside a segment. bisectTimePoints
        // must be sorted ascending, because currentBisectPoint only moves forward across all
        // curves.
        List<BotTangoSerial.BezierCurve> returnedCurves = new List<BotTangoSerial.BezierCurve>();

        if (curves.Count > 0)
        {
            int currentBisectPoint = 0;
            for (int p = 0; p < curves.Count; p++)
            {
                BotTangoSerial.BezierCurve thisCurve = curves[p];
                // Skips points at or before this segment's start, so a point equal to the previous
                // segment's end is passed over here without a cut.
                while (currentBisectPoint < bisectTimePoints.Count && bisectTimePoints[currentBisectPoint] <= thisCurve.Start.X)
                {
                    currentBisectPoint++;
                }
                // Each interior point splits the segment; the left part is emitted and the right
                // part is tested against the next point. For example, segment [0, 1] with points
                // 0.3 and 0.5 emits [0, 0.3] and [0.3, 0.5] here, then [0.5, 1] below.
                while (currentBisectPoint < bisectTimePoints.Count && bisectTimePoints[currentBisectPoint] > thisCurve.Start.X && bisectTimePoints[currentBisectPoint] < thisCurve.End.X)
                {
                    //bisect the curve here
                    BotTangoSerial.BezierCurve lhsCurve = null;
                    BotTangoSerial.BezierCurve rhsCurve = null;
                    thisCurve.Bisect(bisectTimePoints[currentBisectPoint], out lhsCurve, out rhsCurve);
                    returnedCurves.Add(lhsCurve);
                    thisCurve = rhsCurve;
                    currentBisectPoint++;
                }
                returnedCurves.Add(thisCurve);
            }
        }

        return returnedCurves;
    }
}
