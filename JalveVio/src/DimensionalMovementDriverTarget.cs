/*
 * Holds a driver reference plus optional X, Y and Z movement values, where null means that axis is
 * not targeted. The driver is left out of JSON and restored through RebuildAfterDesierialization.
 * IsEquivilent compares two targets axis by axis.
 */
using UnityEngine;

public class DimensionalMovementDriverTarget : IAnimatableDriverTarget
{
    /// <summary>
    /// After deserialization, animatableDriver is null until RebuildAfterDesierialization supplies
    /// it.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public IAnimatableDriver animatableDriver = null;
    public float? targetMovementX = null;
    public float? targetMovementY = null;
    public float? targetMovementZ = null;

    public DimensionalMovementDriverTarget(IAnimatableDriver animatableDriver, float? targetMovementX, float? targetMovementY, float? targetMovementZ = null)
    {
        this.animatableDriver = animatableDriver;
        this.targetMovementX = targetMovementX;
        this.targetMovementY = targetMovementY;
        this.targetMovementZ = targetMovementZ;
    }

    //for serialization
    public DimensionalMovementDriverTarget()
    {

    }

    public IAnimatableDriver GetAnimatableDriver()
    {
        return animatableDriver;
    }

    public void RebuildAfterDesierialization(IAnimatableDriver driver)
    {
        this.animatableDriver = driver;
    }

    /// <summary>
    /// Two targets are equivalent only with the same driver reference, the same set of non-null
    /// axes, and approximately equal values on each axis. For example, (0.5, null, null) and (0.5,
    /// 0.2, null) differ because only one of them has Y.
    /// </summary>
    public bool IsEquivilent(IAnimatableDriverTarget other)
    {
        if (!(other is DimensionalMovementDriverTarget))
        {
            return false;
        }

        DimensionalMovementDriverTarget otherCast = other as DimensionalMovementDriverTarget;
        if (otherCast.animatableDriver != animatableDriver)
        {
            return false;
        }

        if ((otherCast.targetMovementX != null) != (targetMovementX != null))
        {
            return false;
        }

        if (otherCast.targetMovementX != null && targetMovementX != null && !Mathf.Approximately(otherCast.targetMovementX.Value, targetMovementX.Value))
        {
            return false;
        }

        if ((otherCast.targetMovementY != null) != (targetMovementY != null))
        {
            return false;
        }

        if (otherCast.targetMovementY != null && targetMovementY != null && !Mathf.Approximately(otherCast.targetMovementY.Value, targetMovementY.Value))
        {
            return false;
        }

        if ((otherCast.targetMovementZ != null) != (targetMovementZ != null))
        {
            return false;
        }

        if (otherCast.targetMovementZ != null && targetMovementZ != null && !Mathf.Approximately(otherCast.targetMovementZ.Value, targetMovementZ.Value))
        {
            return false;
        }

        return true;
    }
}
