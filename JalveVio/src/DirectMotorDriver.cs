/*
 * Drives a single motor directly. It remembers the last target expressed to it and pushes that
 * target into the motor's view. It turns normalized movement distances into move durations using
 * the motor's maximum speed and jog multiplier. It has no sub-animatables or siblings, so the
 * hierarchy queries return empty lists, and the effector and curve queries involve only the one
 * motor.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class DirectMotorDriver : IAnimatableDriver
{
    protected Motor motor;

    protected MovementDriverTarget lastExpressedTarget;
    /// <summary>
    /// GetCurrentTarget reports this until the first ExpressTarget call, so callers get a target
    /// even before anything has been expressed.
    /// </summary>
    protected MovementDriverTarget startingTarget;
    
    public DirectMotorDriver(Motor motor, float startingMovement)
    {
        this.motor = motor;
        this.startingTarget = new MovementDriverTarget(this, startingMovement);
    }

    public virtual void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        // A target of any other type makes the cast yield null, so GetCurrentTarget falls back to
        // startingTarget afterwards.
        lastExpressedTarget = driverTarget as MovementDriverTarget;

        // The view is refreshed only when the motor has one, and that view is cast to MotorView to
        // receive the new movement.
        if (motor.partView != null)
        {
            (motor.partView as MotorView).UpdateModelMovement(GetCurrentTarget());
        }
    }

    public IAnimatableDriverTarget GetHomeTarget()
    {
        return new MovementDriverTarget(this, motor.GetHomeMovement());
    }

    public IAnimatableDriverTarget GetCurrentTarget()
    {
        if(lastExpressedTarget == null)
        {
            return startingTarget;
        }
        else
        {
            return lastExpressedTarget;
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        List<IHardwareEffector> toReturn = new List<IHardwareEffector>();
        toReturn.Add(motor);
        return toReturn;
    }

    public IAnimatable GetAnimatable()
    {
        return motor;
    }

    /// <summary>
    /// Returns the absolute normalized distance divided by the motor's maximum normalized change
    /// per second. For example, moving from 0.2 to 0.8 at 0.5 per second gives 1.2 seconds. Returns
    /// null when either target is not a MovementDriverTarget or the motor reports no maximum.
    /// </summary>
    public float? GetMaximumSpeedOfMoveInSeconds(IAnimatableDriverTarget startingTarget, IAnimatableDriverTarget endingTarget)
    {
        if(startingTarget is MovementDriverTarget && endingTarget is MovementDriverTarget)
        {
            float startingMovement = (startingTarget as MovementDriverTarget).targetMovement;
            float endingMovement = (endingTarget as MovementDriverTarget).targetMovement;
            float? maxNormalizedChangePerSecond = motor.GetMaxNormalizedMovementPerSecond();

            if(maxNormalizedChangePerSecond != null)
            {
                return Mathf.Abs(endingMovement - startingMovement) / (float)maxNormalizedChangePerSecond;
            }
        }
        return null;
    }

    public float? GetJogSpeedOfMoveInSeconds(IAnimatableDriverTarget startingTarget, IAnimatableDriverTarget endingTarget)
    {
        float? result = GetMaximumSpeedOfMoveInSeconds(startingTarget, endingTarget);
        if(result != null)
        {
            // A multiplier above 1 shortens the jog. For example, 1.2 seconds with a multiplier of
            // 2 gives 0.6 seconds.
            result = result / motor.JogSpeedMultiplier;
        }

        return result;
    }

    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        List<IMovementCurve> results = new List<IMovementCurve>();

        if (movementCurve is CurvedDriverMovementCurve)
        {
            // The curve is rebuilt against this driver with the motor as its only hardware
            // effector. Any other curve type yields an empty list.
            results.Add(new CurvedDriverMovementCurve(this, (movementCurve as CurvedDriverMovementCurve).bezierCurve, new List<IHardwareEffector>() { motor }));
        }

        return results;
    }

    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings)
    {
        return new List<IAnimatable>();
    }

    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        return new List<IAnimatableDriverTarget>();
    }

    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        return new List<IAnimatable>();
    }
}
