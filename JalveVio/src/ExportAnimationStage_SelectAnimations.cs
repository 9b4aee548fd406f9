/*
 * First export stage. It lists one toggle cell for each animation clip held by the animation
 * manager, and each cell reflects and edits the config's selected clips. Cells are cloned from a
 * template, which is active only while cloning, and are destroyed on disable, so every Configure
 * rebuilds the list from scratch.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;
using UnityEngine;

public class ExportAnimationStage_SelectAnimations : MonoBehaviour
{

    [SerializeField] private ExportAnimationStage_SelectAnimations_AnimationCell cellTemplate;
    [SerializeField] private JalveVioButton nextButton;

    private AnimationExportMenu exportMenu;

    private List<ExportAnimationStage_SelectAnimations_AnimationCell> spawnedCells = new List<ExportAnimationStage_SelectAnimations_AnimationCell>();

    public void Configure(AnimationExportMenu exportMenu)
    {
        this.exportMenu = exportMenu;
        cellTemplate.gameObject.SetActive(true);

        foreach (BotAnimationClip animClip in AnimationManager.Instance.animationClips)
        {
            ExportAnimationStage_SelectAnimations_AnimationCell newCell = GameObject.Instantiate(cellTemplate.gameObject, cellTemplate.transform.parent).GetComponent<ExportAnimationStage_SelectAnimations_AnimationCell>();
            newCell.Configure(animClip);
            spawnedCells.Add(newCell);
        }

        cellTemplate.gameObject.SetActive(false);

        // The next button is enabled on entry whatever the selection is. The clip cells disable it
        // again once the last selected clip is removed.
        nextButton.desiredInteractableState = true;
    }

    public void OnDisable()
    {
        foreach (ExportAnimationStage_SelectAnimations_AnimationCell cell in spawnedCells)
        {
            GameObject.Destroy(cell.gameObject);
        }
        spawnedCells = new List<ExportAnimationStage_SelectAnimations_AnimationCell>();
    }
}
