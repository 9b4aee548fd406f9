using JalveVio.Core.Events;

/// <summary>
/// Sent when the app switches to ModelSolo mode. This event carries no data.
/// </summary>
public class UIEvent_SetModeModelSolo : BaseEvent
{
    public UIEvent_SetModeModelSolo()
    {

    }
}
