/*
 * Enables the duplicate button and passes its clicks to PartDepot. On each selection change the
 * button is enabled when something is selected and no selected part is locked. At Start only the
 * selection count is checked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango.Articulation;
public class ToolsDuplicate : MonoBehaviour
{
    public Button duplicateButton;

    public void Start() {
        StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged += OnSelectionChanged;
        duplicateButton.interactable = StudioSelectionManager.Instance.PartSelectionSet.currentSelection.Count > 0;
    }

    public void OnDestroy() {
        if (StudioSelectionManager.Instance != null) {
            StudioSelectionManager.Instance.PartSelectionSet.onSelectionChanged -= OnSelectionChanged;
        }
    }

    public void HandleDuplicate() {
        PartDepot.Instance.HandleDuplicateSelectedParts();
    }

    void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected) {
        duplicateButton.interactable = selectedItems.Count > 0;
        if (selectedItems.Count > 0) {
            // One locked part in the selection is enough to disable the button, so the loop
            // returns at the first one.
            foreach(Part part in SelectionUtil.CurrentSelectionToParts()) {
                if (part.Locked) {
                    duplicateButton.interactable = false;
                    return;
                }
            }
            duplicateButton.interactable = true;
        }
        else {
            duplicateButton.interactable = false;
        }
    }
}
