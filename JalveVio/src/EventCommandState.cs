/*
 * Base for event caster undo records, holding the caster that subclasses cast to their concrete
 * type.
 */
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using UnityEngine.UI;

public class EventCommandState : PartCommandState
{
    protected EventCaster eventCaster;
    public EventCommandState() : base()
    {
    }
}
