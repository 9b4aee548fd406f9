/*
 * Undo record for a curved event caster's maximum normalized speed. The constructor saves the
 * current value, and the caller sets newSpeed. Apply and Revert write one of them through a cast
 * to CurvedEventCaster; nothing is sent to Jogger.
 */
using BotTangoSerial;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;


public class CurvedEventCasterSpeedCommandState : EventCommandState
{
    public float oldSpeed;
    public float newSpeed;

    public override void Apply()
    {
        ((CurvedEventCaster)eventCaster).MaxNormalizedSpeed = newSpeed;
    }

    public override void Revert()
    {
        ((CurvedEventCaster)eventCaster).MaxNormalizedSpeed = oldSpeed;
    }

    public override CommandStateDomain GetDomain()
    {
        return CommandStateDomain.Configure;
    }

    public override string GetName()
    {
        return "Curved Event Caster Speed";
    }
    /// <summary>
    /// Mathf.Approximately treats near-equal floats as equal, so such an edit is a no-op.
    /// </summary>
    public override bool IsEquivilent()
    {
        return Mathf.Approximately(oldSpeed, newSpeed); ;
    }

    public CurvedEventCasterSpeedCommandState(CurvedEventCaster eventCaster) : base()
    {
        this.eventCaster = eventCaster;
        oldSpeed = eventCaster.MaxNormalizedSpeed;
    }
}
