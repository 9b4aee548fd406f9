/*
 * Passes a movement target's value to the caster's slider and ignores every other target type.
 */
using JalveVio.Bottango.ArticulationView;
using UnityEngine;

public class CurvedEventCasterView : EventCasterView
{

    public override void UpdateView(IAnimatableDriverTarget driverTarget)
    {
        if (driverTarget is MovementDriverTarget)
        {
            casterView.SetSliderMovement((driverTarget as MovementDriverTarget).targetMovement);
        }
    }
}
