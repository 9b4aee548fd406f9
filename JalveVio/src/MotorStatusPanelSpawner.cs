using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;

/// <summary>
/// Shows the motor status panel when a single Motor or EventCaster is selected in Configure mode.
/// </summary>
public class MotorStatusPanelSpawner : BaseMenuSpawner {

    [SerializeField] BaseMenuSpawner hierarchySpawner;

    #region UnityMethods

    bool hideInProgress = false;
    bool reshowOnEndOfHide = false;
    bool settingPose;

    protected override void Awake() {
        base.Awake();
        StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnSelectionChanged;
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        if (StudioSelectionManager.Instance != null) {
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnSelectionChanged;
        }
    }

    void OnSelectionChanged(ISelectable selectedItem) {
        // Selection changes outside Configure mode leave the panel as it is.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Configure)
            UpdateVisibility(selectedItem as Part);
    }

    //batch deletion calls OnSelectionChanged before and after deletion if you have deleted all selected parts.  This means you can accidentally send a hiding and showing message at the same time
    //resulting in a very messed up panel.  Stop this by checking for a hide in progress, and keeping track when the panel is being hidden, turning off showing
    //if something changes in the meantime, showing when the hide completes
    void UpdateVisibility(Part selectedItem) {
        // Visibility is frozen while a target pose is being set.
        if (settingPose)
            return;

        if (selectedItem != null && (selectedItem is Motor || selectedItem is EventCaster)) {
            if (!IsShown) {
                Show();
                (clone as MotorStatusPanel).SetHierarchyPanel(hierarchySpawner.GetClone().transform as RectTransform );
            }
            else {
                if (!hideInProgress) {
                    (clone as MotorStatusPanel).UpdateSelectedMotor();
                }
                else {
                    // A show request arriving mid-hide is deferred until OnHideComplete.
                    reshowOnEndOfHide = true;
                }
            }
        }
        else {
            if (IsShown) {
                hideInProgress = true;
                Hide();
            }
        }
    }

    protected override void OnHideComplete() {
        hideInProgress = false;
        if (reshowOnEndOfHide) {
            ISelectable selectedItem = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
            // Only a Motor triggers the reshow here; an EventCaster selection does not.
            if (selectedItem is Motor) {
                Show();
                (clone as MotorStatusPanel).SetHierarchyPanel(hierarchySpawner.GetClone().transform as RectTransform);
            }
            reshowOnEndOfHide = false;
        }
    }

    public override void HandleEvent(BaseEvent baseEvent) {
        base.HandleEvent(baseEvent);
        if (baseEvent is UIEvent_SetModeConfigure
            || baseEvent is UIEvent_HideTabCreate) {
            ISelectable selectedItem = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
            // Outside Configure mode, or with no single selection, the panel is hidden.
            if(selectedItem != null && EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Configure) {
                UpdateVisibility(selectedItem as Part);
            }
            else {
                UpdateVisibility(null);
            }
        }
        else if (baseEvent is UIEvent_BeginSetTargetPose) {
            settingPose = true;
        }
        else if (baseEvent is UIEvent_EndSetTargetPose) {
            settingPose = false;
        }
    }
    #endregion

}
