/*
 * Shows the export modal on its show event and hides it on its hide event, then passes every event
 * on to the base spawner.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

public class AnimationExportMenuSpawner : BaseMenuSpawner
{
    public override void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ShowExportModal)
            Show();
        else if (baseEvent is UIEvent_HideExportModal)
            Hide();
        base.HandleEvent(baseEvent);
    }
}
