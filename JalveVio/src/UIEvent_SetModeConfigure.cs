using JalveVio.Core.Events;

/// <summary>
/// Sent when the app switches to Configure mode. This event carries no data.
/// </summary>
public class UIEvent_SetModeConfigure : BaseEvent
{
    public UIEvent_SetModeConfigure()
    {

    }
}
