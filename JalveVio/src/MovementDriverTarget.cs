/*
 * A normalized movement value for one driver. The driver reference is excluded from JSON and must
 * be restored with RebuildAfterDesierialization after loading. Two targets are equivalent when
 * they share the same driver instance and their values are approximately equal.
 */
using Newtonsoft.Json;
using UnityEngine;

public class MovementDriverTarget : IAnimatableDriverTarget
{
    [JsonIgnore]
    public IAnimatableDriver animatableDriver;
    public float targetMovement;

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public MovementDriverTarget(IAnimatableDriver animatableDriver, float targetMovement)
    {
        this.animatableDriver = animatableDriver;
        this.targetMovement = targetMovement;
    }

    public MovementDriverTarget()
    {}

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        animatableDriver = driver;
    }

    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        if(!(other is MovementDriverTarget))
        {
            return false;
        }

        if((other as MovementDriverTarget).animatableDriver != animatableDriver)
        {
            return false;
        }

        if(!Mathf.Approximately((other as MovementDriverTarget).targetMovement, targetMovement))
        {
            return false;
        }

        return true;
    }
}
