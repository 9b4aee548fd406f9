/*
 * Adapts an EventCaster to the animation system. It remembers the last expressed target and
 * updates the part view on each new one. Home targets and movement curves depend on the concrete
 * caster type (curved, on/off or trigger). Move durations come from the caster's maximum
 * normalized speed, with jog moves slowed further by the curved caster's jog multiplier. The
 * driver reports no sub-animatables or siblings.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using UnityEngine;
using JalveVio.Bottango.Articulation;
using static UnityEngine.GraphicsBuffer;

public class EventCasterAnimatableDriver : IAnimatableDriver
{
    private EventCaster eventCaster;


    public EventCasterAnimatableDriver(EventCaster eventCaster)
    {
        this.eventCaster = eventCaster;

        // The current target starts at home. For curved and on/off casters, GetCurrentTarget is
        // therefore non-null before any target is expressed; for other types it starts null.
        lastExpressedTarget = GetHomeTarget();
    }

    protected IAnimatableDriverTarget lastExpressedTarget;
    public void ExpressTarget(IAnimatableDriverTarget driverTarget)
    {
        lastExpressedTarget = driverTarget;
        // A null target is stored but leaves the view untouched. A non-null one needs partView to
        // be an EventCasterView.
        if (lastExpressedTarget != null && eventCaster.partView != null)
        {
            (eventCaster.partView as EventCasterView).UpdateView(GetCurrentTarget());
        }
    }

    public List<IHardwareEffector> GetHardwareEffectors(bool includeSubAnimatableHardwareEffectors)
    {
        List<IHardwareEffector> result = new List<IHardwareEffector>();
        // The flag is ignored; the caster is the only hardware effector.
        result.Add(eventCaster);
        return result;
    }

    public IAnimatableDriverTarget GetHomeTarget()
    {
        if (eventCaster is CurvedEventCaster)
        {
            return new MovementDriverTarget(this, (eventCaster as CurvedEventCaster).HomeMovement);
        }
        else if (eventCaster is OnOffEventCaster)
        {
            return new OnOffDriverTarget(this, (eventCaster as OnOffEventCaster).onAtHome);
        }
        // Any other caster type, such as a trigger caster, has no home target.
        return null;
    }

    public IAnimatableDriverTarget GetCurrentTarget()
    {
        return lastExpressedTarget;
    }

    public IAnimatable GetAnimatable()
    {
        return eventCaster;
    }

    public float? GetMaximumSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        float? maxPerSecond = eventCaster.GetMaxNormalizedMovementPerSecond();
        if (maxPerSecond.HasValue && startTarget is MovementDriverTarget && endTarget is MovementDriverTarget)
        {
            float endMovement = (endTarget as MovementDriverTarget).targetMovement;
            float startMovement = (startTarget as MovementDriverTarget).targetMovement;
            // Example: moving from 0.2 to 0.8 at 0.5 per second takes 0.6 / 0.5 = 1.2 seconds.
            // Non-movement targets or no speed give null.
            return (Mathf.Abs(endMovement - startMovement)) / maxPerSecond.Value;
        }
        return null;
    }

    public float? GetJogSpeedOfMoveInSeconds(IAnimatableDriverTarget startTarget, IAnimatableDriverTarget endTarget)
    {
        float? speedInSeconds = GetMaximumSpeedOfMoveInSeconds(startTarget, endTarget);
        if(speedInSeconds.HasValue && eventCaster is CurvedEventCaster)
        {
            // Example: 1.2 seconds with a jog multiplier of 0.5 becomes 2.4 seconds. For
            // non-curved casters, the duration is left unchanged.
            speedInSeconds /= (eventCaster as CurvedEventCaster).JogSpeedMultiplier;
        }
        return speedInSeconds;
    }

    public List<IMovementCurve> GetAllMovementCurvesForReferenceMovementCurve(IMovementCurve movementCurve, bool includeSiblingsAndSubanimatables = true)
    {
        List<IMovementCurve> result = new List<IMovementCurve>();
        // Copies the reference curve's data into a new curve bound to this driver and aimed only
        // at this caster. A curve of the wrong type for the caster gives an empty list.
        if(eventCaster is CurvedEventCaster && movementCurve is CurvedDriverMovementCurve)
        {
            result.Add(new CurvedDriverMovementCurve(this, (movementCurve as CurvedDriverMovementCurve).bezierCurve, new List<IHardwareEffector> { eventCaster }));
        }
        else if(eventCaster is OnOffEventCaster && movementCurve is OnOffEffectorMovementCurve)
        {
            result.Add(new OnOffEffectorMovementCurve(this, (movementCurve as OnOffEffectorMovementCurve).on, (movementCurve as OnOffEffectorMovementCurve).timeInSeconds, new List<IHardwareEffector> { eventCaster }));
        }
        else if (eventCaster is TriggerEventCaster && movementCurve is TriggerEffectorMovementCurve)
        {
            result.Add(new TriggerEffectorMovementCurve(this, (movementCurve as TriggerEffectorMovementCurve).timeInSeconds, new List<IHardwareEffector> { eventCaster }));
        }
        return result;
    }

    public List<IAnimatable> GetAllSubAnimatables(bool includeSiblings)
    {
        // An event caster has no sub- or sibling animatables, so these queries return fresh empty
        // lists.
        return new List<IAnimatable>();
    }
    public List<IAnimatableDriverTarget> GetAllSubAnimatableDriverTargetsForThisAnimatableDriverTarget(IAnimatableDriverTarget thisAnimatableDriverTarget, bool includeSiblings)
    {
        return new List<IAnimatableDriverTarget> ();
    }

    public List<IAnimatable> GetAllSiblingAnimatables()
    {
        return new List<IAnimatable>();
    }
}
