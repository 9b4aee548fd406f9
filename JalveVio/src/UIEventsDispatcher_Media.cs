/*
 * Dispatcher for media mode; its activation override only calls the base.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class UIEventsDispatcher_Media : UIEventsDispatcher
{
    public override void SetThisDispatcherActive()
    {
        base.SetThisDispatcherActive();
    }
}
