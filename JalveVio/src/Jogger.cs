/*
 * Turns requested driver targets into movement curves that carry each animatable from where it is
 * now to its target, and hands them to the movement manager as one sequence. SendJog drops null
 * targets and reports success at once when nothing is left to move; otherwise it calls
 * GetJogCurves. GetJogCurves first adds targets for sub-animatables that were moved away from what
 * their parent's current target implies. It then builds one curve per target by its type, skipping
 * targets already reached unless forced, and expands each curve through its driver. While the
 * static locked flag is set, SendJog does nothing.
 */
using BotTangoSerial;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Jogger
{
    /// <summary>
    /// Options for one jog request. Only targets must be supplied; every other option has a usable
    /// default.
    /// </summary>
    public class JogParams
    {
        public List<IAnimatableDriverTarget> targets;
        /// <summary>
        /// When true and the curve has a positive duration, the Bezier handles become half the
        /// duration at each end instead of zero.
        /// </summary>
        public bool curved = true;
        /// <summary>
        /// Passed to MovementManager.Move. When true, unfinished curves of the running sequence
        /// survive for drivers this jog does not touch, and both completion callbacks are chained.
        /// </summary>
        public bool mergeWithExistingMovementIfIncomplete = true;
        /// <summary>
        /// When true, every movement and dimensional curve gets zero duration, and duration
        /// overrides and speed lookups are skipped.
        /// </summary>
        public bool instant;
        /// <summary>
        /// When true, curves are built even when the start value already equals the target.
        /// </summary>
        public bool forceIfAlreadyAtTarget;

        /// <summary>
        /// Also invoked with true straight away when no targets remain or no curves are produced.
        /// </summary>
        public Action<bool> onComplete;
        public Action<float> onUpdate;

        /// <summary>
        /// Shifts both ends of movement and dimensional curves; on/off and trigger curves still
        /// start at time zero.
        /// </summary>
        public float startTimeOffsetInSeconds = 0;

        /// <summary>
        /// Replaces the driver's current value as the starting point for any target whose
        /// animatable matches. With several matches, the last one in the list wins.
        /// </summary>
        public List<IAnimatableDriverTarget> startingOverrideTargets = new List<IAnimatableDriverTarget>();
        /// <summary>
        /// Looked up with the target object itself as the key; the value is used as the curve
        /// duration in seconds instead of the jog speed.
        /// </summary>
        public Dictionary<IAnimatableDriverTarget, float> targetDurationOverrides = new Dictionary<IAnimatableDriverTarget, float>(); 
        /// <summary>
        /// Targets listed here skip sub-animatable discovery, and their curves are expanded without
        /// siblings and sub-animatables.
        /// </summary>
        public List<IAnimatableDriverTarget> animatablesToIgnoreSubanimatablesAndSiblings = new List<IAnimatableDriverTarget>();

        public JogParams(List<IAnimatableDriverTarget> targets)
        { 
            this.targets = targets;
        }

        public JogParams()
        {}
    }

    public static bool locked = false;
  
    public static void SendJog(List<IAnimatableDriverTarget> targets)
    {
        JogParams jogParams = new JogParams(targets);
        SendJog(jogParams);
    }

    public static void SendJog(JogParams jogParams)
    {
        // A locked jogger drops the request silently, and onComplete is not called.
        if (locked)
        {
            return;
        }

        // Null entries are removed, and the caller's JogParams is left holding the filtered list.
        List<IAnimatableDriverTarget> nonNullTargets = new List<IAnimatableDriverTarget>();
        foreach (IAnimatableDriverTarget target in jogParams.targets)
        {
            if(target != null)
            {
                nonNullTargets.Add(target);
            }
        }
        jogParams.targets = nonNullTargets;


        if (jogParams.targets.Count == 0)
        {
            if(jogParams.onComplete != null)
                jogParams.onComplete(true);
            return;
        }

        List<IMovementCurve> results = GetJogCurves(jogParams);

        // With no curves (for example, every target already reached), Move is never called, so any
        // sequence already playing keeps running.
        if(results.Count > 0)
        {
            // A minimum duration of zero lets the sequence length come entirely from its curves.
            MovementManager.Instance.Move(
                new MovementManager.MovementSequence(results, jogParams.onComplete, jogParams.onUpdate, 0),
                jogParams.mergeWithExistingMovementIfIncomplete);
        }
        else
        {
            if (jogParams.onComplete != null)
                jogParams.onComplete(true);
        }
    }

    public static List<IMovementCurve> GetJogCurves(JogParams jogParams)
    {
        List<IMovementCurve> results = new List<IMovementCurve>();

        // A separate list, so discovered sub-targets can be appended while the caller's targets
        // are iterated.
        List<IAnimatableDriverTarget> targets= new List<IAnimatableDriverTarget>();

        targets.AddRange(jogParams.targets);

        // Collects animatables that received their own sub-target here. The final filter uses it
        // to stop a parent's expanded curves from adding a second curve for them.
        List<IAnimatable> targetAnimatables = new List<IAnimatable>();
        foreach (IAnimatableDriverTarget target in jogParams.targets)
        {

            if (!jogParams.animatablesToIgnoreSubanimatablesAndSiblings.Contains(target))
            {
                // Starting sub-targets describe where sub-animatables should be under the driver's
                // current target; ending sub-targets describe where they should be under the
                // requested target.
                List<IAnimatableDriverTarget> startingSubTargets = target.GetAnimatableDriver().GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(target.GetAnimatableDriver().GetCurrentTarget(), true);
                List<IAnimatableDriverTarget> endingSubTargets = target.GetAnimatableDriver().GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(target, true);


                foreach (IAnimatableDriverTarget startingSubTarget in startingSubTargets)
                {
                    // A sub-animatable is jogged explicitly only when its own current target
                    // differs from what the parent's current state implies, that is, when it was
                    // moved independently. In that case its ending sub-target for the same
                    // animatable is added.
                    if (startingSubTarget != null &&
                        startingSubTarget.GetAnimatableDriver().GetCurrentTarget() != null &&
                        !startingSubTarget.IsEquivilent(startingSubTarget.GetAnimatableDriver().GetCurrentTarget()))
                    {
                        foreach (IAnimatableDriverTarget endingSubTarget in endingSubTargets)
                        {
                            if (endingSubTarget.GetAnimatableDriver().GetAnimatable() == startingSubTarget.GetAnimatableDriver().GetAnimatable())
                            {
                                targets.Add(endingSubTarget);
                                targetAnimatables.Add(endingSubTarget.GetAnimatableDriver().GetAnimatable());
                                // Only the first ending sub-target for that animatable is used.
                                break;
                            }
                        }
                    }
                }
            }
        }

        foreach(IAnimatableDriverTarget target in targets)
        {
            IMovementCurve curveToAdd = null;

            if (target is MovementDriverTarget)
            {

                // The driver's current target is read as a MovementDriverTarget to get the start
                // value.
                float valueToStartFromFloat = ((target.GetAnimatableDriver().GetCurrentTarget()) as MovementDriverTarget).targetMovement;

                // There is no break here, so a later matching override replaces an earlier one.
                foreach (IAnimatableDriverTarget targetOverride in jogParams.startingOverrideTargets)
                {
                    if (targetOverride.GetAnimatableDriver().GetAnimatable() == target.GetAnimatableDriver().GetAnimatable())
                    {
                        valueToStartFromFloat = (targetOverride as MovementDriverTarget).targetMovement;
                    }
                }
                
                // The target is rounded to 4 decimals before the comparison. For example, a target
                // of 0.50004 rounds to 0.5 and counts as reached from a start of 0.5.
                if (!jogParams.forceIfAlreadyAtTarget && Mathf.Approximately(valueToStartFromFloat, (float)Math.Round((target as MovementDriverTarget).targetMovement, 4)))
                {
                    continue;
                }

                float durationOfCurve = 0;
                if (!jogParams.instant)
                {
                    if (jogParams.targetDurationOverrides.ContainsKey(target))
                    {
                        durationOfCurve = jogParams.targetDurationOverrides[target];
                    }
                    else
                    {
                        // A null result leaves the duration at zero, so the move becomes instant.
                        float? timePerUnitSpeed = target.GetAnimatableDriver().GetJogSpeedOfMoveInSeconds(new MovementDriverTarget(target.GetAnimatableDriver(), valueToStartFromFloat), target);
                        if (timePerUnitSpeed != null)
                        {
                            // The jog time is doubled here. For example, a 0.6-second jog becomes
                            // a 1.2-second curve.
                            durationOfCurve = (float)timePerUnitSpeed * 2;
                        }
                    }
                }

                Point startPoint = new Point(0 + jogParams.startTimeOffsetInSeconds, valueToStartFromFloat);
                Point endPoint = new Point(durationOfCurve + jogParams.startTimeOffsetInSeconds, (target as MovementDriverTarget).targetMovement);
                Point startTangent = new Point(0, 0);
                Point endTangent = new Point(0, 0);
                if (jogParams.curved)
                {
                    // The time offset cancels out, so this equals durationOfCurve. For example,
                    // 1.2 seconds gives handles of (0.6, 0) and (-0.6, 0).
                    float duration = endPoint.X - startPoint.X;
                    if (duration > 0)
                    {
                        startTangent = new Point(duration * 0.5f, 0);
                        endTangent = new Point(duration * -0.5f, 0);
                    }
                }


                curveToAdd = new CurvedDriverMovementCurve(target.GetAnimatableDriver(), new BezierCurve(startPoint, startTangent, endPoint, endTangent));
            }

            else if (target is DimensionalMovementDriverTarget)
            {
                // Each axis is nullable, and a null axis carries no movement.
                float? valueToStartFromFloatX = ((target.GetAnimatableDriver().GetCurrentTarget()) as DimensionalMovementDriverTarget).targetMovementX;
                float? valueToStartFromFloatY = ((target.GetAnimatableDriver().GetCurrentTarget()) as DimensionalMovementDriverTarget).targetMovementY;
                float? valueToStartFromFloatZ = ((target.GetAnimatableDriver().GetCurrentTarget()) as DimensionalMovementDriverTarget).targetMovementZ;

                foreach (IAnimatableDriverTarget targetOverride in jogParams.startingOverrideTargets)
                {
                    if (targetOverride.GetAnimatableDriver().GetAnimatable() == target.GetAnimatableDriver().GetAnimatable())
                    {
                        valueToStartFromFloatX = (targetOverride as DimensionalMovementDriverTarget).targetMovementX;
                        valueToStartFromFloatY = (targetOverride as DimensionalMovementDriverTarget).targetMovementY;
                        valueToStartFromFloatZ = (targetOverride as DimensionalMovementDriverTarget).targetMovementZ;
                    }
                }
              
                // An axis counts as travel only when both its start value and the driver's current
                // value on that axis are non-null and the start differs from the target rounded to
                // 4 decimals. If no axis travels, the target is skipped.
                if (!jogParams.forceIfAlreadyAtTarget)
                {
                    bool noTravel = true;

                    if (valueToStartFromFloatX != null && (target.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget).targetMovementX != null
                        && !Mathf.Approximately((float)valueToStartFromFloatX, (float)Math.Round((float)(target as DimensionalMovementDriverTarget).targetMovementX, 4)))
                    {
                        noTravel = false;
                    }

                    if (valueToStartFromFloatY != null && (target.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget).targetMovementY != null
                        && !Mathf.Approximately((float)valueToStartFromFloatY, (float)Math.Round((float)(target as DimensionalMovementDriverTarget).targetMovementY, 4)))
                    {
                        noTravel = false;
                    }

                    if (valueToStartFromFloatZ != null && (target.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget).targetMovementZ != null
                       && !Mathf.Approximately((float)valueToStartFromFloatZ, (float)Math.Round((float)(target as DimensionalMovementDriverTarget).targetMovementZ, 4)))
                    {
                        noTravel = false;
                    }

                    if (noTravel)
                    {
                        continue;
                    }
                }

                float durationOfCurve = 0;
                if (!jogParams.instant)
                {
                    if (jogParams.targetDurationOverrides.ContainsKey(target))
                    {
                        durationOfCurve = jogParams.targetDurationOverrides[target];
                    }
                    else
                    {
                        float? timePerUnitSpeed = target.GetAnimatableDriver().GetJogSpeedOfMoveInSeconds(new DimensionalMovementDriverTarget(target.GetAnimatableDriver(), valueToStartFromFloatX, valueToStartFromFloatY, valueToStartFromFloatZ), target);
                        if (timePerUnitSpeed != null)
                        {
                            // Unlike the single-axis case, the jog time is used as is and shared
                            // by all three axes.
                            durationOfCurve = (float)timePerUnitSpeed;
                        }
                    }
                }

                // Each axis curve stays null when the target leaves that axis unset.
                BezierCurve curveX = null;
                BezierCurve curveY = null;
                BezierCurve curveZ = null;

                if ((target as DimensionalMovementDriverTarget).targetMovementX != null)
                {
                    Point startPoint = new Point(0 + jogParams.startTimeOffsetInSeconds, (float)valueToStartFromFloatX);
                    Point endPoint = new Point(durationOfCurve + jogParams.startTimeOffsetInSeconds, (float)(target as DimensionalMovementDriverTarget).targetMovementX);
                    Point startTangent = new Point(0, 0);
                    Point endTangent = new Point(0, 0);
                    if (jogParams.curved)
                    {
                        float duration = endPoint.X - startPoint.X;
                        if (duration > 0)
                        {
                            startTangent = new Point(duration * 0.5f, 0);
                            endTangent = new Point(duration * -0.5f, 0);
                        }
                    }

                    curveX = new BezierCurve(startPoint, startTangent, endPoint, endTangent);
                }

                if ((target as DimensionalMovementDriverTarget).targetMovementY != null)
                {
                    Point startPoint = new Point(0 + jogParams.startTimeOffsetInSeconds, (float)valueToStartFromFloatY);
                    Point endPoint = new Point(durationOfCurve + jogParams.startTimeOffsetInSeconds, (float)(target as DimensionalMovementDriverTarget).targetMovementY);
                    Point startTangent = new Point(0, 0);
                    Point endTangent = new Point(0, 0);
                    if (jogParams.curved)
                    {
                        float duration = endPoint.X - startPoint.X;
                        if (duration > 0)
                        {
                            startTangent = new Point(duration * 0.5f, 0);
                            endTangent = new Point(duration * -0.5f, 0);
                        }
                    }

                    curveY = new BezierCurve(startPoint, startTangent, endPoint, endTangent);
                }

                if ((target as DimensionalMovementDriverTarget).targetMovementZ != null)
                {
                    Point startPoint = new Point(0 + jogParams.startTimeOffsetInSeconds, (float)valueToStartFromFloatZ);
                    Point endPoint = new Point(durationOfCurve + jogParams.startTimeOffsetInSeconds, (float)(target as DimensionalMovementDriverTarget).targetMovementZ);
                    Point startTangent = new Point(0, 0);
                    Point endTangent = new Point(0, 0);
                    if (jogParams.curved)
                    {
                        float duration = endPoint.X - startPoint.X;
                        if (duration > 0)
                        {
                            startTangent = new Point(duration * 0.5f, 0);
                            endTangent = new Point(duration * -0.5f, 0);
                        }
                    }

                    curveZ = new BezierCurve(startPoint, startTangent, endPoint, endTangent);
                }

                curveToAdd = new DimensionalCurvedDriverMovementCurve(target.GetAnimatableDriver(), curveX, curveY, curveZ);
            }

            else if (target is OnOffDriverTarget)
            {
                // Only the driver's current on/off state, or an override, decides whether a switch
                // is needed.
                bool valueToStartFromBool = ((target.GetAnimatableDriver().GetCurrentTarget()) as OnOffDriverTarget).on;

                foreach (IAnimatableDriverTarget targetOverride in jogParams.startingOverrideTargets)
                {
                    if (targetOverride.GetAnimatableDriver().GetAnimatable() == target.GetAnimatableDriver().GetAnimatable())
                    {
                        valueToStartFromBool = (targetOverride as OnOffDriverTarget).on;
                    }
                }

                if (!jogParams.forceIfAlreadyAtTarget && (target as OnOffDriverTarget).on == valueToStartFromBool)
                {
                    continue;
                }

                // The switch happens at time zero, and the start time offset is not applied.
                curveToAdd = new OnOffEffectorMovementCurve(target.GetAnimatableDriver(), (target as OnOffDriverTarget).on, 0);
            }

            else if (target is TriggerDriverTarget)
            {
                // Trigger targets always produce a curve, with no already-at-target check.
                curveToAdd = new TriggerEffectorMovementCurve(target.GetAnimatableDriver(), 0);
            }

            else if (target is AudioDriverTarget)
            {
                //do nothing
            }

            else
            {
                // An unknown target type ends the whole build, returning only the curves collected
                // so far; later targets are dropped.
                Debug.LogError("I don't know how to jog this kind of target");
                return results;
            }

            if (curveToAdd != null)
            {
                // The driver may expand one reference curve into curves for related animatables.
                // The second argument is false for targets listed in
                // animatablesToIgnoreSubanimatablesAndSiblings.
                List<IMovementCurve> curveList = target.GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(
                    curveToAdd, !jogParams.animatablesToIgnoreSubanimatablesAndSiblings.Contains(target));

                foreach(IMovementCurve curve in curveList)
                {
                    // The curve for the target's own animatable is kept. A curve for another
                    // animatable is kept only if that animatable was not already given its own
                    // sub-target above.
                    if(curve.GetAnimatableDriver().GetAnimatable() == target.GetAnimatableDriver().GetAnimatable() ||
                        !targetAnimatables.Contains(curve.GetAnimatableDriver().GetAnimatable()))
                    {
                        results.Add(curve);
                    }
                }
            }
        }
        return results;
    }
}
