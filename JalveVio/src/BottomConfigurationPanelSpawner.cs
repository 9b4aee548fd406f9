using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;

/// <summary>
/// Shows a bottom configuration panel while the part selection suits it (ShouldBeShown) in
/// Configure mode, refreshes the panel when the selection changes while shown, and hides it
/// otherwise.
/// </summary>
public class BottomConfigurationPanelSpawner : BaseMenuSpawner
{
    private bool visibilityDirty;

    protected override void Awake()
    {
        base.Awake();
        StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnSelectionChanged;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnSelectionChanged;
        }
    }

    protected virtual bool ShouldBeShown()
    {
        return false;
    }

    protected virtual void UpdateCloneWithNewSelection(Part selectedItem)
    {
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        if (baseEvent is UIEvent_SetModeConfigure || baseEvent is UIEvent_SetModeAnimate || baseEvent is UIEvent_SetModeHardware
            || baseEvent is UIEvent_SetModeMedia || baseEvent is UIEvent_SetModeModelSolo
            || baseEvent is UIEvent_BeginSetTargetPose || baseEvent is UIEvent_EndSetTargetPose)
        {
            // Re-evaluated at the end of the frame, after subclasses have handled the same event.
            visibilityDirty = true;
        }
    }

    private void LateUpdate()
    {
        if (visibilityDirty)
        {
            visibilityDirty = false;
            UpdateVisibility();
        }
    }

    private void OnSelectionChanged(ISelectable selectedItem)
    {
        UpdateVisibility();
    }

    private void UpdateVisibility()
    {
        bool show = EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Configure && ShouldBeShown();
        if (show && !IsShown)
        {
            Show();
        }
        else if (show)
        {
            UpdateCloneWithNewSelection(StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() as Part);
        }
        else if (IsShown)
        {
            Hide();
        }
    }
}
