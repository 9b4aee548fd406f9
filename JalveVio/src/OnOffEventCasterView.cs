/*
 * Turns an on/off target's state into the caster's toggle animation.
 */
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

public class OnOffEventCasterView : EventCasterView
{
    public override void UpdateView(IAnimatableDriverTarget driverTarget)
    {
        casterView.SetOnOff((driverTarget as OnOffDriverTarget).on);
    }
}
