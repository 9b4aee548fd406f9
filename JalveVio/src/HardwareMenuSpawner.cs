/*
 * Shows the hardware menu on the hardware mode event and hides it on the configure, animate or
 * media mode events; any other event only reaches the base handler. The base handler runs after
 * the switch, so it sees the menu already shown or hidden.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using UnityEngine;

public class HardwareMenuSpawner : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        switch (baseEvent)
        {
            case UIEvent_SetModeHardware eventHardware:
                Show();
                break;
            case UIEvent_SetModeConfigure eventConfigure:
            case UIEvent_SetModeAnimate eventAnimate:
            case UIEvent_SetModeMedia eventMedia:
                Hide();
                break;
            default:
                break;
        }
        base.HandleEvent(baseEvent);
    }
}
