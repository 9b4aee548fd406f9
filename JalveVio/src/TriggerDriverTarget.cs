/*
 * Represents a trigger as a driver target that carries only its driver. The serial value is always
 * 1, and two targets are equivalent when both are TriggerDriverTarget with the same driver
 * reference.
 */
using Newtonsoft.Json;
using UnityEngine;


public class TriggerDriverTarget : IAnimatableDriverTarget
{

    /// <summary>
    /// Not serialized; RebuildAfterDesierialization sets the driver again.
    /// </summary>
    [JsonIgnore]
    public IAnimatableDriver animatableDriver;

    public TriggerDriverTarget(IAnimatableDriver animatableDriver)
    {
        this.animatableDriver = animatableDriver;
    }

    public TriggerDriverTarget()
    {

    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public float ConvertToFloatForSerial()
    {
        return 1f;
    }
    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        animatableDriver = driver;
    }

    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        if (!(other is TriggerDriverTarget))
        {
            return false;
        }
        if ((other as TriggerDriverTarget).animatableDriver != animatableDriver)
        {
            return false;
        }
        return true;
    }
}
