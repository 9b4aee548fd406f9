/*
 * Shows or hides the tools panel after the base spawner has handled the event. The panel is hidden
 * in model-solo mode and while clearing for a file open. It is shown on entering Animate,
 * Configure, Media or Hardware mode and after a new project loads or a file opens.
 */
using UnityEngine;
using JalveVio.Bottango.UI;
using JalveVio.Ixdevia.UI;
using JalveVio.Core.Events;

namespace JalveVio.Ixdevia.UI
{
    public class ToolsPanelSpawner : Core.UI.BaseMenuSpawner
    {

        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            if (baseEvent is UIEvent_SetModeModelSolo)
            {
                Hide(true);
            }
            else if (baseEvent is UIEvent_SetModeAnimate || baseEvent is UIEvent_SetModeConfigure
                                                         || baseEvent is UIEvent_SetModeMedia 
                                                         || baseEvent is UIEvent_SetModeHardware)
            {
                Show(true);
            }
            else if (baseEvent is UIEvent_ClearForFileOpening)
            {
                Hide(true);
            }
            else if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened)
            {
                Show(true);
            }
        }
    }
}
