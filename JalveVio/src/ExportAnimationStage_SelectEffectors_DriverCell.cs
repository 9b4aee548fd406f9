/*
 * One controller's block in the effector stage, showing the controller's name, one cell per
 * effector, and a three-state toggle that sums up how many of those effectors are selected. The
 * driver toggle and the effector cells call into each other. An effector cell refreshes this
 * toggle after changing the selection, and this toggle rewrites the selection for all its
 * effectors and then refreshes each cell.
 */
using BotTangoSerial;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;
using UnityEngine;

public class ExportAnimationStage_SelectEffectors_DriverCell : MonoBehaviour
{
    [SerializeField] private ExportAnimationStage_SelectEffectors_EffectorCell effectorCellTemplate;
    [SerializeField] private TextMeshProUGUI driverNameText;
    [SerializeField] private JalveVioThreeStateToggle driverToggle;
    [SerializeField] private JalveVioButton nextButton;

    private List<IHardwareEffector> effectors;
    private AnimationExportMenu exportMenu;

    private List<ExportAnimationStage_SelectEffectors_EffectorCell> spawnedCells;

    public void Configure(SerialController controller, List<IHardwareEffector> effectors, AnimationExportMenu exportMenu)
    {
        this.effectors = effectors;
        this.exportMenu = exportMenu;
        driverNameText.text = SerialCommsManager.Instance.controllerMetaData[controller].Name;
        effectorCellTemplate.gameObject.SetActive(true);

        spawnedCells = new List<ExportAnimationStage_SelectEffectors_EffectorCell>();
        foreach (IHardwareEffector e in effectors)
        {
            ExportAnimationStage_SelectEffectors_EffectorCell newCell = GameObject.Instantiate(effectorCellTemplate.gameObject, effectorCellTemplate.transform.parent).GetComponent<ExportAnimationStage_SelectEffectors_EffectorCell>();
            newCell.Configure(e, exportMenu, this);
            spawnedCells.Add(newCell);
        }

        effectorCellTemplate.gameObject.SetActive(false);
        // Sets the driver toggle from the current selection once all effector cells exist.
        UpdateDriverToggle();
    }

    /// <summary>
    /// A partial selection gives heldDown, no selection gives off, and a full selection gives on.
    /// For example, with 2 of 3 effectors selected, any is true and all is false, so the state is
    /// heldDown. An empty effector list leaves all true, so the state is on.
    /// </summary>
    public void UpdateDriverToggle()
    {
        bool allResultInSelection = true;
        bool anyResultInSelection = false;
        foreach (IHardwareEffector e in effectors)
        {
            if (exportMenu.exportConfig.selectedEffectors.Contains(e))
                anyResultInSelection = true;
            else
                allResultInSelection = false;
        }

        if (anyResultInSelection && !allResultInSelection)
            driverToggle.SetState(JalveVioThreeStateToggle.ThreeStateToggleState.heldDown, true);
        else if (!allResultInSelection)
            driverToggle.SetState(JalveVioThreeStateToggle.ThreeStateToggleState.off, true);
        else
            driverToggle.SetState(JalveVioThreeStateToggle.ThreeStateToggleState.on, true);
    }

    /// <summary>
    /// On adds each missing effector, off removes each selected one, and heldDown changes nothing.
    /// The next button then follows the selection across all drivers, not just this one.
    /// </summary>
    public void HandleDriverToggle(JalveVioThreeStateToggle.ThreeStateToggleState toggleState)
    {
        foreach (IHardwareEffector effector in effectors)
        {
            if (toggleState == JalveVioThreeStateToggle.ThreeStateToggleState.on && !exportMenu.exportConfig.selectedEffectors.Contains(effector))
                exportMenu.exportConfig.selectedEffectors.Add(effector);
            else if (toggleState == JalveVioThreeStateToggle.ThreeStateToggleState.off && exportMenu.exportConfig.selectedEffectors.Contains(effector))
                exportMenu.exportConfig.selectedEffectors.Remove(effector);
        }

        foreach (ExportAnimationStage_SelectEffectors_EffectorCell cell in spawnedCells)
        {
            cell.UpdateToggle();
        }

        nextButton.desiredInteractableState = exportMenu.exportConfig.selectedEffectors.Count > 0;
    }
}
