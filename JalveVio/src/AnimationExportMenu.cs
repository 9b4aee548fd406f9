/*
 * Runs a four-step export wizard (pick clips, pick effectors, settings, export) around one
 * StudioExportConfig that every stage panel receives through Configure(this). Configure seeds that
 * config and always enters the first stage. GoNext and GoBack move one step along the fixed stage
 * order. Each SetStage method activates the incoming panel, plays its show or reverse transition,
 * hides the outgoing one, refreshes the page indicators and sets the back and next buttons, so
 * currentStage must always match the visible panel.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

public class AnimationExportMenu : BaseMenu
{
    [SerializeField] ExportAnimationStage_SelectAnimations stageSelectAnimations;
    [SerializeField] TransitionableObject animationsTransition;

    [SerializeField] ExportAnimationStage_SelectEffectors stageSelectEffectors;
    [SerializeField] TransitionableObject effectorsTransition;

    [SerializeField] ExportAnimationStage_Settings stageSettings;
    [SerializeField] TransitionableObject settingsTransition;

    [SerializeField] ExportAnimationStage_Export stageExport;
    [SerializeField] TransitionableObject exportTransition;

    [SerializeField] TransitionableObject page2Indication;
    [SerializeField] TransitionableObject page3Indication;
    [SerializeField] TransitionableObject page4Indication;

    [SerializeField] JalveVioButton backButton;
    [SerializeField] JalveVioButton nextButton;

    /// <summary>
    /// Public so the stage panels handed this menu can read and change the selection and settings
    /// being built.
    /// </summary>
    public StudioExportConfig exportConfig;

    /// <summary>
    /// False until the first stage has been set once; it separates the initial layout (deactivate
    /// every later panel) from a return to the first stage (play the reverse transition).
    /// </summary>
    bool initialSet = false;

    /// <summary>
    /// Only Configure, GoNext and GoBack change the stage, through the SetStage methods.
    /// </summary>
    Stage currentStage = Stage.selectAnims;
    enum Stage
    {
        selectAnims,
        selectEffectors,
        settings,
        export
    }

    public override void Configure()
    {
        // When a previous export config exists, the wizard starts from a clone of it, taken after
        // Validate has run on the stored defaults.
        if (ProjectDefaults.Instance.defaults.lastExportedConfig != null)
        {
            ProjectDefaults.Instance.defaults.Validate();
            exportConfig = ProjectDefaults.Instance.defaults.lastExportedConfig.Clone();
        }
        else
        {
            // With no previous export, the new config selects every animation clip.
            exportConfig = new StudioExportConfig();
            exportConfig.selectedClips.AddRange(AnimationManager.Instance.animationClips);
            // Runs after the clips are added, so the effector selection is worked out for the
            // clips just selected.
            exportConfig.ReselectEffectorsForClips();

            exportConfig.playOnStart = true;
            // The first selected clip becomes the starting clip; with no animation clips, indexing
            // [0] throws.
            exportConfig.startingClip = exportConfig.selectedClips[0];
            // Looping follows the starting clip's own loop flag.
            exportConfig.loop = exportConfig.startingClip.loop;
        }

        // Every Configure call restarts the wizard at the first stage, whatever stage it was left
        // on.
        SetStageSelectAnims();
    }

    private void SetStageSelectAnims()
    {
        currentStage = Stage.selectAnims;
        stageSelectAnimations.gameObject.SetActive(true);
        UpdatePaginationIndication();
        // Later entries here come from the effectors stage, so the clip panel plays its reverse
        // transition and the effectors panel hides.
        if (initialSet)
        {
            animationsTransition.TransitionTo("reverse");
            effectorsTransition.Hide();
        }
        else
        {
            animationsTransition.gameObject.SetActive(true);
            stageSelectEffectors.gameObject.SetActive(false);
            stageSettings.gameObject.SetActive(false);
            stageExport.gameObject.SetActive(false);
            initialSet = true;
        }

        // Configured after the panel is activated, so the stage sets itself up on an active
        // object.
        stageSelectAnimations.Configure(this);

        // The first stage has no previous step.
        backButton.desiredInteractableState = false;
    }

    private void SetStageSelectEffectors(bool reverse)
    {
        currentStage = Stage.selectEffectors;
        stageSelectEffectors.gameObject.SetActive(true);

        // reverse means coming back from settings, so settings hides and effectors plays its
        // reverse transition; otherwise it is arriving from the clip stage.
        if (reverse)
        {
            settingsTransition.Hide();
            effectorsTransition.TransitionTo("reverse");
        }
        else
        {
            animationsTransition.Hide();
            effectorsTransition.Show();
        }

        stageSelectEffectors.Configure(this);
        UpdatePaginationIndication();

        backButton.desiredInteractableState = true;
        // Made visible again because the export stage hides the next button.
        nextButton.gameObject.SetActive(true);
    }

    private void SetStageSettings(bool reverse)
    {
        // Coming back from export, the next button is hidden and must be shown again.
        nextButton.gameObject.SetActive(true);
        currentStage = Stage.settings;
        stageSettings.gameObject.SetActive(true);

        // reverse means arriving from export, which is hidden; otherwise effectors is hidden and
        // settings shown.
        if (reverse)
        {
            settingsTransition.TransitionTo("reverse");
            exportTransition.Hide();
        }
        else
        {
            effectorsTransition.Hide();
            settingsTransition.Show();
        }

        stageSettings.Configure(this);
        UpdatePaginationIndication();

        backButton.desiredInteractableState = true;
    }

    private void SetStageExport()
    {
        currentStage = Stage.export;
        stageExport.gameObject.SetActive(true);
        // Export is only reached forward from settings, so there is no reverse case.
        exportTransition.Show();
        settingsTransition.Hide();

        stageExport.Configure(this);
        UpdatePaginationIndication();

        backButton.desiredInteractableState = true;
        // Last stage: the next button is hidden, and GoNext has no case for export anyway.
        nextButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Indicator for page N is shown for every stage at or after page N and hidden before it; for
    /// example at settings, pages 2 and 3 show and 4 hides. Show is only called when the indicator
    /// is not already shown, while Hide is called unconditionally.
    /// </summary>
    private void UpdatePaginationIndication()
    {
        switch (currentStage)
        {
            case Stage.selectAnims:
                { 
                 page2Indication.Hide();
                 page3Indication.Hide();
                 page4Indication.Hide();
                 break;
                }
            case Stage.selectEffectors:
                { 
                 if(!page2Indication.IsShown()) page2Indication.Show();
                 page3Indication.Hide();
                 page4Indication.Hide();
                 break;
                }
            case Stage.settings:
                {
                 if (!page2Indication.IsShown()) page2Indication.Show();
                 if (!page3Indication.IsShown()) page3Indication.Show();
                 page4Indication.Hide();
                 break;
                }
            case Stage.export:
                {
                 if (!page2Indication.IsShown()) page2Indication.Show();
                 if (!page3Indication.IsShown()) page3Indication.Show();
                 if (!page4Indication.IsShown()) page4Indication.Show();
                 break;
                }
        } 
    }

    /// <summary>
    /// Only sends the hide event; stage state persists until the next Configure resets it.
    /// </summary>
    public void Close()
    {
        EventsManager.Instance.SendEvent(new UIEvent_HideExportModal());
    }

    /// <summary>
    /// At the export stage none of the cases match, so the call does nothing.
    /// </summary>
    public void GoNext()
    {
        switch (currentStage)
        {
            case Stage.selectAnims:
                SetStageSelectEffectors(false);
                break;
            case Stage.selectEffectors:
                SetStageSettings(false);
                break;
            case Stage.settings:
                SetStageExport();
                break;
        }
    }

    /// <summary>
    /// At the first stage none of the cases match, so the call does nothing.
    /// </summary>
    public void GoBack()
    {
        switch (currentStage)
        {
            case Stage.selectEffectors:
                SetStageSelectAnims();
                break;
            case Stage.settings:
                SetStageSelectEffectors(true);
                break;
            case Stage.export:
                SetStageSettings(true);
                break;
        }
    }
}
