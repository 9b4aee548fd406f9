/*
 * Undo record for whether an on/off event caster is on at home. The constructor saves the current
 * value, and the caller sets newOn. Apply and Revert set onAtHome to the new or old value, then
 * pass the caster's home target to Jogger.SendJog.
 */
using BotTangoSerial;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;


public class OnOffEventCasterHomeOnCommandState : EventCommandState
{
    public bool oldOn;
    public bool newOn;

    public override void Apply()
    {
        ((OnOffEventCaster)eventCaster).onAtHome = newOn;
        // The home target is fetched after the flag is written, so anything in it that depends on
        // the flag sees the new value.
        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget>();
        targets.Add(eventCaster.GetAnimatableDriver().GetHomeTarget());
        Jogger.SendJog(targets);
    }

    public override void Revert()
    {
        ((OnOffEventCaster)eventCaster).onAtHome = oldOn;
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
        return "On Off Event Caster Home On";
    }
    /// <summary>
    /// A toggle that ends where it began yields a no-op record.
    /// </summary>
    public override bool IsEquivilent()
    {
        return oldOn == newOn;
    }

    public OnOffEventCasterHomeOnCommandState(OnOffEventCaster eventCaster) : base()
    {
        this.eventCaster = eventCaster;
        oldOn = eventCaster.onAtHome;
    }
}
