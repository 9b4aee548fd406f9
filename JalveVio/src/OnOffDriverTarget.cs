/*
 * Holds an on/off state for one driver and is serialized without its driver reference, which
 * RebuildAfterDesierialization restores. ConvertToFloatForSerial maps on to 1 and off to 0. Two
 * targets are equivalent only with the same driver instance and the same state.
 */
using Newtonsoft.Json;
using UnityEngine;

public class OnOffDriverTarget : IAnimatableDriverTarget
{
    [JsonIgnore]
    public IAnimatableDriver animatableDriver;
    public bool on;

    public OnOffDriverTarget(IAnimatableDriver animatableDriver, bool on)
    {
        this.animatableDriver = animatableDriver;
        this.on = on;
    }

    public OnOffDriverTarget()
    {}

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public float ConvertToFloatForSerial()
    {
        if(on)
        {
            return 1.0f;
        }
        else
        {
            return 0.0f;
        }
    }

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        animatableDriver = driver;
    }

    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        if(!(other is OnOffDriverTarget))
        {
            return false;
        }

        if((other as OnOffDriverTarget).animatableDriver != animatableDriver)
        {
            return false;
        }

        if((other as OnOffDriverTarget).on != on)
        {
            return false;
        }

        return true;
    }
}
