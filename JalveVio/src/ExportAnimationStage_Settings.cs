/*
 * Settings stage. It edits the export config's starting clip, play-on-start and loop options, and
 * loop can only be changed while play-on-start is on.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;
using UnityEngine;

public class ExportAnimationStage_Settings : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown defaultClip;
    [SerializeField] private JalveVioToggle playOnStartToggle;
    [SerializeField] private JalveVioToggle loopToggle;
    [SerializeField] private CanvasGroup loopGroup; 

    private JalveVioButton loopButton;

    private AnimationExportMenu exportMenu;

    public void Configure(AnimationExportMenu exportMenu)
    {
        this.exportMenu = exportMenu;
        loopButton = loopToggle.GetComponent<JalveVioButton>();

        List<string> clipNames = new List<string>();
        foreach (BotAnimationClip clip in exportMenu.exportConfig.selectedClips)
        {
            clipNames.Add(clip.name);
        }
        // Options follow the order of the selected clips, so a dropdown index equals that clip's
        // index in the list. HandleClipChanged relies on this to map the index back to a clip.
        defaultClip.AddOptions(clipNames);
        defaultClip.SetValueWithoutNotify(exportMenu.exportConfig.selectedClips.IndexOf(exportMenu.exportConfig.startingClip));


        playOnStartToggle.SetState(exportMenu.exportConfig.playOnStart, false);
        loopToggle.SetState(exportMenu.exportConfig.loop, false);

        UpdateLoopState();
    }

    public void HandleClipChanged(int value)
    {
        exportMenu.exportConfig.startingClip = exportMenu.exportConfig.selectedClips[value];
    }

    public void HandleLoopToggle(bool on)
    {
        exportMenu.exportConfig.loop = on;
    }

    public void HandlePlayOnStartToggle(bool on)
    {
        exportMenu.exportConfig.playOnStart = on;

        // Turning play-on-start off here also clears loop and switches the loop toggle off.
        if (!on)
        {
            exportMenu.exportConfig.loop = false;
            loopToggle.SetState(false, true);
        }

        UpdateLoopState();
    }

    public void OnDisable()
    {
        // Options are cleared on disable because Configure appends them; otherwise every visit
        // would add the clip names again.
        defaultClip.ClearOptions();
    }

    public void UpdateLoopState()
    {
        // While play-on-start is off, the loop group is dimmed to half opacity and the loop button
        // is made non-interactable; otherwise both are restored.
        if (!exportMenu.exportConfig.playOnStart)
        {
            loopGroup.alpha = 0.5f;
            loopButton.desiredInteractableState = false;
        }
        else
        {
            loopGroup.alpha = 1;
            loopButton.desiredInteractableState = true;
        }
    }
}
