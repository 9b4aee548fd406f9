/*
 * Effector stage. It first checks every effector used by the selected clips' tracks for ones that
 * cannot be exported; if any exist, it lists their names and disables the next button. Otherwise
 * it asks StudioExport for the effectors grouped by controller and builds one driver cell per
 * controller, and each driver cell builds its own effector cells. When there are no effectors at
 * all, an empty-state object is shown and next is disabled.
 */
using BotTangoSerial;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;
using UnityEngine;

public class ExportAnimationStage_SelectEffectors : MonoBehaviour
{
    [SerializeField] private ExportAnimationStage_SelectEffectors_DriverCell driverCellTemplate;
    [SerializeField] private GameObject emptyEffectorsObject;
    [SerializeField] private TextMeshProUGUI badIdentifierText;
    [SerializeField] private JalveVioButton nextButton;


    private List<ExportAnimationStage_SelectEffectors_DriverCell> spawnedDriverCells = new List<ExportAnimationStage_SelectEffectors_DriverCell>();

    public void Configure(AnimationExportMenu exportMenu)
    {
        // Names can repeat: an effector used by several tracks or several selected clips is added
        // once for each use.
        List<string> hotEffectorNames = new List<string>();
        foreach (BotAnimationClip clip in exportMenu.exportConfig.selectedClips)
        {
            foreach (BotAnimationTrack track in clip.animationTracks)
            {
                // Tracks with no animatable are skipped before the driver is looked up.
                if (track.animatable == null)
                    continue;
                foreach (IHardwareEffector effector in track.GetAnimatableDriver().GetHardwareEffectors(true))
                {
                    // An effector part counts as conflicting when its go-live check returns any
                    // result other than CouldGoLive. An audio effector counts when it is not set
                    // to play on hardware or cannot go live. Effectors of other types are never
                    // listed.
                    if (effector is EffectorPart &&
                        (effector as EffectorPart).GetCouldGoLiveResult().result != EffectorPart.CouldGoLiveResult.Result.CouldGoLive)
                        hotEffectorNames.Add(effector.GetName());

                    else if (effector is BotAudioEffector &&
                        (!(effector as BotAudioEffector).playOnHardware || !(effector as BotAudioEffector).CouldGoLive()))
                        hotEffectorNames.Add(effector.GetName());
                }
            }
        }

        if (hotEffectorNames.Count > 0)
        {
            // handle bad effectors here
            emptyEffectorsObject.SetActive(false);
            badIdentifierText.gameObject.SetActive(true);
            driverCellTemplate.gameObject.SetActive(false);
            nextButton.desiredInteractableState = false;

            // The list is appended to the text's existing content. With names A and B, it adds two
            // line breaks and then "Conflicting Effectors: A, B."
            badIdentifierText.text += "\n";
            badIdentifierText.text += "\n";
            badIdentifierText.text += "Conflicting Effectors: ";
            for (int i = 0; i < hotEffectorNames.Count; i++)
            {
                badIdentifierText.text += hotEffectorNames[i];
                if (i == hotEffectorNames.Count - 1)
                    badIdentifierText.text += ".";
                else
                    badIdentifierText.text += ", ";
            }
        }
        else
        {
            // Reached only when nothing conflicts. Each key becomes one driver cell that holds
            // that controller's effectors.
            Dictionary<SerialController, List<IHardwareEffector>> effectorsPerDriver = StudioExport.GetDriversAndEffectorsForAnimations(exportMenu.exportConfig.selectedClips);

            if (effectorsPerDriver.Keys.Count > 0)
            {
                emptyEffectorsObject.SetActive(false);
                driverCellTemplate.gameObject.SetActive(true);
                foreach (SerialController controller in effectorsPerDriver.Keys)
                {
                    ExportAnimationStage_SelectEffectors_DriverCell newCell = GameObject.Instantiate(driverCellTemplate.gameObject, driverCellTemplate.transform.parent).GetComponent<ExportAnimationStage_SelectEffectors_DriverCell>();
                    newCell.Configure(controller, effectorsPerDriver[controller], exportMenu);
                    spawnedDriverCells.Add(newCell);
                }
                driverCellTemplate.gameObject.SetActive(false);
            }
            else
            {
                emptyEffectorsObject.SetActive(true);
                nextButton.desiredInteractableState = false;
                driverCellTemplate.gameObject.SetActive(false);
                badIdentifierText.gameObject.SetActive(false);
            }
        }
    }

    public void OnDisable()
    {
        foreach (ExportAnimationStage_SelectEffectors_DriverCell cell in spawnedDriverCells)
        {
            GameObject.Destroy(cell.gameObject);
        }
        spawnedDriverCells = new List<ExportAnimationStage_SelectEffectors_DriverCell>();
    }
}
