/*
 * Dispatcher for viewing a single model on its own. Activation clears the selection, hides all
 * parts, stores the current tool and switches to View, locks undo registration and subscribes to
 * selection changes; deactivation restores the parts and tool, unlocks undo and unsubscribes.
 * While active, selection changes drive the inspector tab, and pivot-change events resync the
 * soloed model.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class UIEventsDispatcher_ModelSolo : UIEventsDispatcher
{
    /// <summary>
    /// Set on activation and restored on deactivation, so deactivation expects a matching earlier
    /// activation.
    /// </summary>
    private ToolsManager.Tool cachedTool;
    public override void SetThisDispatcherActive()
    {
        StudioSelectionManager.Instance.PartSelectionSet.ClearSelection();
        PartDepot.Instance.HideAllParts();
        cachedTool = ToolsManager.Instance.activeTool;
        ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.View);
        StudioUndo.Instance.SetRegistrationLock(true);
        // Paired with the unsubscribe on deactivation, so the handler is attached only while this
        // dispatcher is active.
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnSelectionChanged;
        base.SetThisDispatcherActive();
    }

    public override void SetThisDispatcherInactive()
    {
        PartDepot.Instance.UnhideAllParts();
        ToolsManager.Instance.SetActiveTool(cachedTool);
        StudioUndo.Instance.SetRegistrationLock(false);
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnSelectionChanged;
        base.SetThisDispatcherInactive();
    }

    protected void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        List<Part> selectedParts = SelectionUtil.CurrentSelectionToParts();
        // Rebuilds the item count before this change as current minus newly selected plus
        // unselected; for example, 2 now, 1 newly selected and 0 unselected gives 1 before.
        int numSelected = selectedItems.Count - newlySelected.Count + unselected.Count;
        // Exactly one item before and not exactly one part now ends the inspector tab.
        if (numSelected == 1 && selectedParts.Count != 1)
        {
            EventsManager.Instance.SendEvent(new UIEvent_EndTabInspector());
        }
        if (selectedParts.Count == 1)
        {
            // Moving to one part from any other count shows the inspector; going from one item to
            // one part refreshes it.
            if (numSelected != 1)
            {
                EventsManager.Instance.SendEvent(new UIEvent_ShowTabInspector());
            }
            else
            {
                EventsManager.Instance.SendEvent(new UIEvent_RefreshTabInspector());
            }
        }
    }


    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        switch (baseEvent)
        {
            case UIEvent_ModelPivotChanged eventModelPivotChange:
                // Resyncs the soloed model with the changed part and that part's parent from
                // PartDepot.
                CustomModelManager.Instance.SyncronizePositionRotationAndPivotOffset(CustomModelManager.Instance.soloedModel, eventModelPivotChange.part, PartDepot.Instance.GetPartParent(eventModelPivotChange.part), true);
                break;
            default:
                break;
        }
    }
}
