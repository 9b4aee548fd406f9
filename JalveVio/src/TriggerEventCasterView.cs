/*
 * Plays the trigger animation for any target it receives, whatever the target holds.
 */
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

public class TriggerEventCasterView : EventCasterView
{
    public override void UpdateView(IAnimatableDriverTarget driverTarget)
    {
        casterView.HandleTriggerOccured();
    }
}
