/*
 * Undo record for a curved event caster's home movement. Apply and Revert write the new or old
 * value through a cast to CurvedEventCaster, then pass the caster's home target to Jogger.SendJog.
 * The constructor accepts only a CurvedEventCaster, which is what makes the cast valid.
 */
using BotTangoSerial;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;


public class CurvedEventCasterHomeMovementCommandState : EventCommandState
{
    public float oldHome;
    public float newHome;

    public override void Apply()
    {
        ((CurvedEventCaster)eventCaster).HomeMovement = newHome;
        // A one-element list holding the home target, which is the form Jogger.SendJog takes.
        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();
        targets.Add(eventCaster.GetAnimatableDriver().GetHomeTarget());
        Jogger.SendJog(targets);
    }

    public override void Revert()
    {
        ((CurvedEventCaster)eventCaster).HomeMovement = oldHome;
        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();
        targets.Add(eventCaster.GetAnimatableDriver().GetHomeTarget());
        Jogger.SendJog(targets);
    }

    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public override string GetName()
    {
        return "Curved Event Caster Home Movement";
    }
    /// <summary>
    /// The floats are compared with Mathf.Approximately, so tiny rounding differences count as no
    /// change.
    /// </summary>
    public override bool IsEquivilent()
    {
        return Mathf.Approximately(oldHome, newHome); ;
    }

    public CurvedEventCasterHomeMovementCommandState(CurvedEventCaster eventCaster) : base()
    {
        this.eventCaster = eventCaster;
        oldHome = eventCaster.HomeMovement;
    }
}
