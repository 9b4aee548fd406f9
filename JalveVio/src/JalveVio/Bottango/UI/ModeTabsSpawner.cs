/*
 * After the base spawner handles each event, shows or hides the mode tabs menu. It is hidden in
 * solo model mode and while clearing for a file open. It is shown on any of the four editor modes,
 * when a new project loads, or after a file opens.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Bottango.UI
{
    public class ModeTabsSpawner : BaseMenuSpawner
    {
        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            if (baseEvent is UIEvent_SetModeModelSolo)
            {
                Hide(true);
            }
            else if (baseEvent is UIEvent_SetModeAnimate ||
                baseEvent is UIEvent_SetModeConfigure ||
                baseEvent is UIEvent_SetModeHardware ||
                baseEvent is UIEvent_SetModeMedia)
            {
                Show(true);                
            }
            else if (baseEvent is UIEvent_ClearForFileOpening) { Hide(true); }
            else if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened) { Show(true); }

        }
    }
}
