using JalveVio.Core.Events;

/// <summary>
/// Sent when the app switches to Media mode. This event carries no data.
/// </summary>
public class UIEvent_SetModeMedia : BaseEvent
{
    public UIEvent_SetModeMedia()
    {

    }
}
