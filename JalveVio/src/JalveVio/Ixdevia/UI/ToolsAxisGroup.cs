/*
 * Two-toggle group that switches ToolsManager between global and local space on click. The
 * highlight changes only when a UIEvent_SpaceChanged arrives, and it is read back from
 * ToolsManager.activeSpace; any space other than Local is shown on the global toggle.
 */
using JalveVio.Ixdevia;
using JalveVio.Ixdevia.UI;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Ixdevia.UI
{
    public class ToolsAxisGroup : ToolGroup
    {
        public ToolGroupToggle globalToggle;
        public ToolGroupToggle localToggle;

        void Start()
        {
            toggles.Add(globalToggle);
            toggles.Add(localToggle);
        }
        
        public override void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_SpaceChanged)
            {
                if (ToolsManager.Instance.activeSpace == ToolsManager.Space.Local)
                {
                    SetToggleActive(localToggle);
                }
                else //Global
                {
                    SetToggleActive(globalToggle);
                }
            }
        }

        public override void HandleToggleClick(ToolGroupToggle toggle)
        {
            // SetToggleActive is not called here: the click only requests the space change, and
            // the highlight waits for the event.
            base.HandleToggleClick(toggle);

            if (toggle == globalToggle)
            {
                ToolsManager.Instance.SetActiveSpace(ToolsManager.Space.Global);
            }
            else if (toggle == localToggle)
            {
                ToolsManager.Instance.SetActiveSpace(ToolsManager.Space.Local);
            }
        }
    }
}
