/*
 * A single effector row. Its toggle adds the effector to or removes it from the export config's
 * selected effectors, then asks its driver cell to refresh the three-state toggle.
 */
using BotTangoSerial;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;
using UnityEngine;

public class ExportAnimationStage_SelectEffectors_EffectorCell : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI effectorNameText;
    [SerializeField] private JalveVioToggle effectorToggle;
    [SerializeField] private JalveVioButton nextButton;

    private ExportAnimationStage_SelectEffectors_DriverCell driverCell;
    private IHardwareEffector effector;
    private AnimationExportMenu exportMenu;

    public void Configure(IHardwareEffector effector, AnimationExportMenu exportMenu, ExportAnimationStage_SelectEffectors_DriverCell driverCell)
    {
        this.driverCell = driverCell;
        this.effector = effector;
        this.exportMenu = exportMenu;
        effectorNameText.text = effector.GetName();

        effectorToggle.SetState(exportMenu.exportConfig.selectedEffectors.Contains(effector), false);
    }

    /// <summary>
    /// The selection change and the driver refresh happen only when the selection differs from the
    /// toggle, so a call matching the current state does nothing. The next button stays enabled
    /// while any effector in the config is selected.
    /// </summary>
    public void HandleToggle(bool on)
    {
        if (on)
        {
            if (!exportMenu.exportConfig.selectedEffectors.Contains(effector))
            {
                exportMenu.exportConfig.selectedEffectors.Add(effector);
                driverCell.UpdateDriverToggle();
            }
        }
        else
        {
            if (exportMenu.exportConfig.selectedEffectors.Contains(effector))
            {
                exportMenu.exportConfig.selectedEffectors.Remove(effector);
                driverCell.UpdateDriverToggle();
            }
        }

        nextButton.desiredInteractableState = exportMenu.exportConfig.selectedEffectors.Count > 0;
    }

    /// <summary>
    /// Called by the driver cell after a bulk change. It sets the toggle only when the toggle
    /// disagrees with the selection.
    /// </summary>
    public void UpdateToggle()
    {
        bool currentlyOnBool = effectorToggle.isOn;
        bool shouldBeOn = exportMenu.exportConfig.selectedEffectors.Contains(effector);

        if (shouldBeOn != currentlyOnBool)
            effectorToggle.SetState(shouldBeOn, true);
    }
}
