/*
 * Shows the home menu on a show-home event and hides it once a project is created or opened.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

/// <summary>
/// UI component class that handles the spawning of the Home Menu.
/// </summary>
public class MenuSpawner_Home : BaseMenuSpawner
{
    private bool initialShowComplete = false;

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened)
        {
            Hide();
        }
        else if (baseEvent is UIEvent_ShowHome)
        {
            Show();
            // The gradient fade runs on the clone's HomeMenu after Show.
            clone.GetComponent<HomeMenu>().FadeInGradient();
        }
    }

    /// <summary>
    /// The first show ignores animated and uses the base default; later calls pass it through.
    /// </summary>
    public override void Show(bool animated = true)
    {
        if (!initialShowComplete)
        {
            base.Show();
            initialShowComplete = true;
        }
        else
        {
            base.Show(animated);
        }
    }
}
