/*
 * Dispatcher for hardware mode that adds nothing to UIEventsDispatcher.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class UIEventsDispatcher_Hardware : UIEventsDispatcher
{

}
