/*
 * In configure mode, drives the inspector tab from part selection changes. The handler is
 * subscribed only between SetThisDispatcherActive and SetThisDispatcherInactive. Each change
 * compares the selection count before and after to choose whether to end, show or refresh the tab.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Configure mode: the inspector tab follows the part selection, shown while exactly one part is
    /// selected.
    /// </summary>
    public class UIEventsDispatcher_Configure : UIEventsDispatcher
    {
        public override void SetThisDispatcherActive()
        {
            // Paired with the removal in SetThisDispatcherInactive; without that removal the
            // handler would keep running after this mode is left.
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnSelectionChanged;
            base.SetThisDispatcherActive();
        }

        public override void SetThisDispatcherInactive()
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnSelectionChanged;
            base.SetThisDispatcherInactive();
        }

        private void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
        {
            List<Part> selectedParts = SelectionUtil.CurrentSelectionToParts();
            // The count before this change: now, less the newly selected, plus the unselected.
            int numSelectedBefore = selectedItems.Count - newlySelected.Count + unselected.Count;
            // Example: one part selected, then a second added gives 2 - 1 + 0 = 1 before and two
            // parts now, so the tab ends.
            if (numSelectedBefore == 1 && selectedParts.Count != 1)
            {
                EventsManager.Instance.SendEvent(new UIEvent_EndTabInspector());
            }
            else if (selectedParts.Count == 1)
            {
                // From none to one part gives 1 - 1 + 0 = 0 before, so the tab is shown; swapping
                // one part for another gives 1 - 1 + 1 = 1, so it is refreshed.
                if (numSelectedBefore != 1)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ShowTabInspector());
                }
                else
                {
                    EventsManager.Instance.SendEvent(new UIEvent_RefreshTabInspector());
                }
            }
        }
    }
}
