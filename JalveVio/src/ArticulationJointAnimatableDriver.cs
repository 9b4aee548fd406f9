/*
 * Drives an articulation joint's normalized movement and hands timing, hardware effectors and
 * extra curves to the motor linked through joint.motorLink when there is one. The last target
 * passed to ExpressTarget is kept as the current target, starting from the joint's home movement.
 * GetOffsetForCurrentMovement maps that target onto the joint's offset range. Joints on the same
 * motor are treated as siblings: curve and target requests fan out to each of them and to the
 * motor's own driver, so one movement value moves every joint on that motor.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class ArticulationJointAnimatableDriver : IAnimatableDriver
{
    private ArticulationJoint joint;
    private MovementDriverTarget lastExpressedTarget;

    public ArticulationJointAnimatableDriver(ArticulationJoint articulationJoint)
    {
        joint = articulationJoint;
        // Starting from the home target gives GetCurrentTarget and GetOffsetForCurrentMovement a
        // value before anything has been expressed.
        lastExpressedTarget = GetHomeTarget() as MovementDriverTarget; // set the target to the home target on creation 
    }

    public void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        // The target is stored before the view check, so the current target updates even when no
        // view is attached; the view is only told to refresh afterwards.
        lastExpressedTarget = driverTarget as MovementDriverTarget;

        if (joint.partView == null)
        {
            return;
        }
        (joint.partView as ArticulationJointView).HandleJointExpressed();
    }

    public float? GetMaximumSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        // just return null if there's not a connected motor
        if (joint.motorLink == null)
        {
            return null;
        }

        // With a motor linked, the motor's driver sets the limit for the same start and end
        // targets.
        return joint.motorLink.motor.GetAnimatableDriver().GetMaximumSpeedOfMoveInSeconds(startTarget, endTarget);
    }

    public float? GetJogSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        // gotta use something constant as a jog speed if there's no motor
        if (joint.motorLink == null)
        {
            // With no motor, the time is the movement distance divided by a constant rate of 4 per
            // second: moving from 0.2 to 0.8 gives 0.6 / 4 = 0.15 seconds, and a full move from 0
            // to 1 takes 0.25 seconds.
            float percentPerSecond = 4f;
            return Mathf.Abs(((MovementDriverTarget)endTarget).targetMovement - ((MovementDriverTarget)startTarget).targetMovement) / percentPerSecond;
        }

        // otherwise use the motor's speed
        return joint.motorLink.motor.GetAnimatableDriver().GetJogSpeedOfMoveInSeconds(startTarget, endTarget);
    }

    /// <summary>
    /// Anything other than a CurvedDriverMovementCurve yields an empty list. Otherwise the list
    /// holds, in order: a copy of the bezier bound to this driver, a copy for each other joint on
    /// the same motor, then whatever the motor's driver returns for the reference curve. Each joint
    /// copy gets an empty effector list.
    /// </summary>
    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        if (!(movementCurve is CurvedDriverMovementCurve))
        {
            return new List<IMovementCurve>();
        }

        List<IMovementCurve> movementCurves = new List<IMovementCurve>();
        movementCurves.Add(new CurvedDriverMovementCurve(this, ((CurvedDriverMovementCurve)movementCurve).bezierCurve, new List<IHardwareEffector>()));

        if (includeSiblingsAndSubanimatables && joint.motorLink != null)
        {
            foreach (MotorJointLink link in joint.motorLink.motor.jointLinks)
            {
                // Skips this joint, which already has its copy at the front of the list.
                if(link.articulationJoint != joint)
                {
                    movementCurves.Add(new CurvedDriverMovementCurve(link.articulationJoint.GetAnimatableDriver(), ((CurvedDriverMovementCurve)movementCurve).bezierCurve, new List<IHardwareEffector>()));
                }
            }
            movementCurves.AddRange(joint.motorLink.motor.GetAnimatableDriver().GetAllMovementCurvesForReferenceMovementCurve(movementCurve));
        }

        return movementCurves;
    }

    public IAnimatableDriverTarget GetJogDriverTargetForMovement(float movement)
    {
        // Clamps into 0..1, so 1.3 becomes 1 and -0.2 becomes 0.
        if (movement > 1)
        {
            movement = 1;
        }
        if (movement < 0)
        {
            movement = 0;
        }
        return new MovementDriverTarget(this, movement);
    }

    public IAnimatableDriverTarget GetHomeTarget()
    {
        return new MovementDriverTarget(this, joint.GetHomeMovement());
    }

    public IAnimatableDriverTarget GetCurrentTarget()
    {
        return lastExpressedTarget;
    }

    /// <summary>
    /// The joint adds no effectors of its own. The result is empty unless sub-animatable effectors
    /// are requested and a motor is linked; in that case the motor's effectors are returned,
    /// including those of its own sub-animatables.
    /// </summary>
    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        List<IHardwareEffector> hardwareEffectors = new List<IHardwareEffector>();
        if (includeSubAnimatableHardwareEffectors && joint.motorLink != null)
        {
            hardwareEffectors.AddRange(joint.motorLink.motor.GetAnimatableDriver().GetHardwareEffectors(true));
        }
        return hardwareEffectors;
    }

    public IAnimatable GetAnimatable()
    {
        return joint;
    }

    /// <summary>
    /// Interpolates across the joint's offset range by the current movement; for example, offsetMin
    /// -45, offsetMax 45 and movement 0.25 give -22.5.
    /// </summary>
    public float GetOffsetForCurrentMovement()
    {
        return Mathf.Lerp(joint.offsetMin, joint.offsetMax, ((MovementDriverTarget)GetCurrentTarget()).targetMovement);
    }

    /// <summary>
    /// Without a motor the list is empty even when siblings are requested; with one, the motor
    /// comes first, followed by the siblings.
    /// </summary>
    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings)
    {
        List<IAnimatable> animatables = new List<IAnimatable>();
        if (joint.motorLink != null)
        {
            animatables.Add(joint.motorLink.motor);
            if (includeSiblings)
            {
                animatables.AddRange(joint.GetSiblings());
            }
        }
        return animatables;
    }

    /// <summary>
    /// Builds one target per driven part, each carrying the same targetMovement as the given
    /// target: the motor's driver first, then, if asked, each other joint on that motor. With no
    /// motor the list is empty.
    /// </summary>
    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        List<IAnimatableDriverTarget> animatables = new List<IAnimatableDriverTarget>();
        if (joint.motorLink != null)
        {
            animatables.Add(new MovementDriverTarget(joint.motorLink.motor.GetAnimatableDriver(), (thisAnimatableDriverTarget as MovementDriverTarget).targetMovement));
            if (includeSiblings)
            {
                foreach (MotorJointLink link in joint.motorLink.motor.jointLinks)
                {
                    if (link.articulationJoint != joint)
                    {
                        animatables.Add(new MovementDriverTarget(link.articulationJoint.GetAnimatableDriver(), (thisAnimatableDriverTarget as MovementDriverTarget).targetMovement));
                    }
                }
            }
        }
        return animatables;
    }

    /// <summary>
    /// Unlike GetAllSubAnimatables, this returns the siblings whether or not a motor is linked.
    /// </summary>
    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        List<IAnimatable> animatables = new List<IAnimatable>();
        foreach (ArticulationJoint link in joint.GetSiblings())
        {
            animatables.Add(link);
        }
        return animatables;
    }
}
