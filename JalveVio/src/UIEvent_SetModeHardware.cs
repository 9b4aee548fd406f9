using JalveVio.Core.Events;

/// <summary>
/// Sent when the app switches to Hardware mode. This event carries no data.
/// </summary>
public class UIEvent_SetModeHardware : BaseEvent
{
    public UIEvent_SetModeHardware()
    {

    }
}
