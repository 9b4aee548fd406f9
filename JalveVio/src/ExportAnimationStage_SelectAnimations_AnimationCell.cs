/*
 * One row of the clip list. Its toggle mirrors whether its clip is in the export config's selected
 * clips and adds or removes the clip when toggled.
 */
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;
using UnityEngine;

public class ExportAnimationStage_SelectAnimations_AnimationCell : MonoBehaviour
{
    [SerializeField] private JalveVioToggle toggle;
    [SerializeField] private AnimationExportMenu exportMenu;
    [SerializeField] private TextMeshProUGUI animName;
    [SerializeField] private JalveVioButton nextButton;
    private BotAnimationClip clip;

    public void Configure(BotAnimationClip clip)
    {
        this.clip = clip;

        toggle.SetState(exportMenu.exportConfig.selectedClips.Contains(clip), false);
        animName.text = clip.name;
    }

    /// <summary>
    /// The selection changes only when it differs from the toggle state, so a repeated call with
    /// the same state does nothing. After any change the selected effectors are recomputed for the
    /// new clip set. The next button turns on when a clip is added and off once no clips remain
    /// selected.
    /// </summary>
    public void HandleToggle(bool on)
    {
        if (on && !exportMenu.exportConfig.selectedClips.Contains(clip))
        {
            exportMenu.exportConfig.selectedClips.Add(clip);
            exportMenu.exportConfig.ReselectEffectorsForClips();
            nextButton.desiredInteractableState = true;
        }
        else if (!on && exportMenu.exportConfig.selectedClips.Contains(clip))
        {
            exportMenu.exportConfig.selectedClips.Remove(clip);
            exportMenu.exportConfig.ReselectEffectorsForClips();

            if (exportMenu.exportConfig.selectedClips.Count == 0)
                nextButton.desiredInteractableState = false;
        }
    }

}
