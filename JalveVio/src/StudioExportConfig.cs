/*
 * Holds the choices for one export: which clips, which effectors, the starting clip, and the
 * play-on-start and loop flags. Clone copies both lists into new lists that share the same clips
 * and effectors. ReselectEffectorsForClips replaces the effector selection with every effector the
 * clips reach on a controller. Validate prunes clips that AnimationManager no longer holds, and
 * fails when none are left or the starting clip is not among them. Only on success does it also
 * prune effectors that PartDepot and AudioManager no longer list.
 */
using BotTangoSerial;
using System;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango;
using UnityEngine;

public class StudioExportConfig
{
    public List<BotAnimationClip> selectedClips = new List<BotAnimationClip>();
    public List<IHardwareEffector> selectedEffectors = new List<IHardwareEffector>();
    public BotAnimationClip startingClip;
    public bool playOnStart = true;
    public bool loop = true;

    public StudioExportConfig()
    {

    }

    public StudioExportConfig Clone()
    {
        StudioExportConfig config = new StudioExportConfig();
        config.selectedClips.AddRange(selectedClips);
        config.selectedEffectors.AddRange(selectedEffectors);
        config.startingClip = startingClip;
        config.playOnStart = playOnStart;
        config.loop = loop;
        return config;
    }

    public void ReselectEffectorsForClips()
    {
        // Rebuilds the list from scratch, so earlier manual choices are lost. Effectors come out
        // grouped by controller, in dictionary order.
        selectedEffectors = new List<IHardwareEffector>();
        Dictionary<SerialController, List<IHardwareEffector>> controllerToEffectorsWithSampledEffectors = StudioExport.GetDriversAndEffectorsForAnimations(selectedClips);
        foreach (SerialController controller in controllerToEffectorsWithSampledEffectors.Keys)
        {
            foreach(IHardwareEffector effector in controllerToEffectorsWithSampledEffectors[controller])
            {
                selectedEffectors.Add(effector);
            }
        }
    }

    public bool Validate()
    {
        List<BotAnimationClip> validSelectedClips = new List<BotAnimationClip>();
        foreach (BotAnimationClip animationClip in selectedClips)
        {
            if (AnimationManager.Instance.animationClips.Contains(animationClip))
            {
                validSelectedClips.Add(animationClip);
            }
        }
        // Clips are pruned before the checks below, so a failed Validate still leaves the clip
        // list trimmed.
        selectedClips = validSelectedClips;

        if(selectedClips.Count == 0)
        {
            return false;
        }
        // A starting clip that was removed, or a null starting clip, makes the whole configuration
        // invalid.
        if (!selectedClips.Contains(startingClip))
        {
            return false;
        }

        List<IHardwareEffector> validSelectedEffectors = new List<IHardwareEffector>();
        List<Part> allParts = PartDepot.Instance.GetAllParts();
        foreach(IHardwareEffector effector in selectedEffectors)
        {
            // An effector is kept only while it is still a known part or a known audio effector.
            // Any other effector type is dropped.
            if(effector is EffectorPart && allParts.Contains((EffectorPart)effector))
            {
                validSelectedEffectors.Add(effector);
            }
            if(effector is BotAudioEffector && AudioManager.Instance.GetAllAudioEffectors().Contains(effector as BotAudioEffector))
            {
                validSelectedEffectors.Add(effector);
            }
        }
        selectedEffectors = validSelectedEffectors;
        return true;
    }
}
