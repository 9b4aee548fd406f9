using JalveVio.Core.Events;

/// <summary>
/// Sent when the app switches to Animate mode. This event carries no data.
/// </summary>
public class UIEvent_SetModeAnimate : BaseEvent
{
    public UIEvent_SetModeAnimate()
    {

    }
}
