using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;

/// <summary>
/// UI component class that handles the spawning of the About Menu.
/// </summary>
public class MenuSpawner_About : BaseMenuSpawner
{
    /// <summary>
    /// Shows or hides the About menu in response to the events sent by AboutMenu and HomeMenu.
    /// </summary>
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_ShowAbout)
        {
            Show();
        }
        else if (baseEvent is UIEvent_DismissAbout)
        {
            Hide();
        }
    }
}
