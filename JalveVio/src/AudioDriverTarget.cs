/*
 * Records an audio target as a driver, the AudioKeyframe it belongs to and a time value. The
 * driver is left out of JSON, so after loading it stays null until RebuildAfterDesierialization
 * hands it back, while the keyframe and time are serialized.
 */
using Newtonsoft.Json;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class AudioDriverTarget : IAnimatableDriverTarget
{
    [JsonIgnore]
    public IAnimatableDriver animatableDriver;
    public AudioKeyframe parentKeyframe;
    public float timeFromStart;

    public AudioDriverTarget(IAnimatableDriver animatableDriver, AudioKeyframe parentKeyframe, float timeFromStart)
    {
        this.animatableDriver = animatableDriver;
        this.parentKeyframe = parentKeyframe;
        this.timeFromStart = timeFromStart;
    }

    /// <summary>
    /// Parameterless constructor lets Newtonsoft.Json create an instance; every field keeps its
    /// default.
    /// </summary>
    public AudioDriverTarget() { }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        animatableDriver = driver;
    }

    /// <summary>
    /// Targets match only when the other is an AudioDriverTarget whose driver and keyframe compare
    /// equal with != and whose time passes Mathf.Approximately.
    /// </summary>
    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        if(!(other is AudioDriverTarget))
        {
            return false;
        }

        if((other as AudioDriverTarget).animatableDriver != animatableDriver)
        {
            return false;
        }

        if ((other as AudioDriverTarget).parentKeyframe != parentKeyframe)
        {
            return false;
        }

        if (!Mathf.Approximately((other as AudioDriverTarget).timeFromStart, timeFromStart))
        {
            return false;
        }
        return true;
    }
}
