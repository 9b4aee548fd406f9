/*
 * Holds the abstract serializable stepper settings: the counterclockwise and clockwise step
 * limits, copied and compared after the motor-level fields.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public abstract class SerializedStepperHardwareConfiguration : SerializedMotorHardwareConfiguration
{
    /// <summary>
    /// Stepper's properties keep MaxCounterSteps at or below 0 and MaxClockSteps at or above 0.
    /// Direct field writes bypass those clamps.
    /// </summary>
    public int MaxCounterSteps;
    public int MaxClockSteps;

    public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
    {
        base.DeepCopyOntoClone(clone);

        (clone as SerializedStepperHardwareConfiguration).MaxCounterSteps = MaxCounterSteps;
        (clone as SerializedStepperHardwareConfiguration).MaxClockSteps = MaxClockSteps;
    }

    public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
    {
        if (!base.IsEquivilent(other))
            return false;

        if ((other as SerializedStepperHardwareConfiguration).MaxCounterSteps != MaxCounterSteps)
            return false;

        if ((other as SerializedStepperHardwareConfiguration).MaxClockSteps != MaxClockSteps)
            return false;

        return true;
    }
}
