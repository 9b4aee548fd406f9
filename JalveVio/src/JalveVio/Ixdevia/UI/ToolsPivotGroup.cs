/*
 * Two-toggle group choosing between group and individual pivots in ToolsManager. Unlike the other
 * tool groups, it highlights the clicked toggle immediately, and it also re-syncs from
 * ToolsManager.activePivot on UIEvent_PivotChanged.
 */
using JalveVio.Ixdevia;
using JalveVio.Ixdevia.UI;
using JalveVio.Bottango.UI;
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Ixdevia.UI
{
    public class ToolsPivotGroup : ToolGroup
    {
        public ToolGroupToggle groupToggle;
        public ToolGroupToggle individualToggle;

        void Start()
        {
            toggles.Add(groupToggle);
            toggles.Add(individualToggle);
        }
        
        public override void HandleToggleClick(ToolGroupToggle toggle)
        {
            base.HandleToggleClick(toggle);

            // individualToggle maps to Pivot.Local; a toggle matching neither field sets no pivot
            // but is still highlighted below.
            if (toggle == individualToggle)
            {
                ToolsManager.Instance.SetActivePivot(ToolsManager.Pivot.Local);
            }
            else if (toggle == groupToggle)
            {
                ToolsManager.Instance.SetActivePivot(ToolsManager.Pivot.Group);
            }
            SetToggleActive(toggle);
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            if (baseEvent is UIEvent_PivotChanged)
            {                
                // Any pivot other than Local is shown on the group toggle.
                if (ToolsManager.Instance.activePivot == ToolsManager.Pivot.Local)
                {
                    SetToggleActive(individualToggle);
                }
                else  //Group
                {
                    SetToggleActive(groupToggle);
                }
            }
        }
    }
}
