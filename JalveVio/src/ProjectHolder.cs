/*
 * Plain container for a whole project: saving fills its lists from the live managers and writes it
 * as JSON, and loading rebuilds it after upconverting by saveVersion, then restores each list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class ProjectHolder
{
    public string saveVersion;
    public List<CustomModelMedia> importedModels = new List<CustomModelMedia>();
    public List<PartHolder> parts = new List<PartHolder>();
    public List<BotAudioEffector> audioEffectors = new List<BotAudioEffector>();
    public List<BotAnimationClip> animationClips = new List<BotAnimationClip>();
    public ProjectDefaults.Defaults projectDefaults = new ProjectDefaults.Defaults();
    public List<SerialControllerMetaData> serialControllerMetaDatas = new List<SerialControllerMetaData>();


}
