/*
 * Undo record for an event caster's user-set identifier. The constructor snapshots the current
 * identifier, and the caller sets newIdentifier. Apply and Revert each write their value.
 */
using BotTangoSerial;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;

public class EventCasterIdentifierCommandState : EventCommandState
{
    public string oldIdentifier;
    public string newIdentifier;

    public override void Apply()
    {
        eventCaster.userSetIdentifier = newIdentifier;

        // Only a caster that is live is taken out of live mode and announced with
        // UIEvent_EffectorLiveChanged; a caster that was not live gets no event.
        if (eventCaster.live)
        {
            eventCaster.SetLive(false);
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(eventCaster, false));
        }
    }

    public override void Revert()
    {
        eventCaster.userSetIdentifier = oldIdentifier;

        if (eventCaster.live)
        {
            eventCaster.SetLive(false);
            JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(eventCaster, false));
        }
    }

    /// <summary>
    /// Places the record in the Configure domain.
    /// </summary>
    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public override string GetName()
    {
        return "Event Caster Identifier";
    }
    /// <summary>
    /// Uses plain string equality, so two nulls count as equal.
    /// </summary>
    public override bool IsEquivilent()
    {
        return oldIdentifier == newIdentifier;
    }

    public EventCasterIdentifierCommandState(EventCaster eventCaster) : base()
    {
        this.eventCaster = eventCaster;
        oldIdentifier = eventCaster.userSetIdentifier;
    }
}
