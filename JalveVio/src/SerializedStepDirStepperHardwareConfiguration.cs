/*
 * Holds the serializable settings of a step/direction stepper: step pin, direction pin and a
 * direction polarity flag, on top of the stepper step limits. The overrides list the pins, copy
 * the fields onto a clone and compare them, each calling the base first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class SerializedStepDirStepperHardwareConfiguration : SerializedStepperHardwareConfiguration
{
    public int StepPin;
    public int DirPin;
    public bool ClockwiseIsLow;

    /// <summary>
    /// Pins are listed in the order step, then direction.
    /// </summary>
    public override List<int> GetPins()
    {
        List<int> pins = new List<int>();
        pins.Add(StepPin);
        pins.Add(DirPin);
        return pins;
    }

    /// <summary>
    /// clone must be this type. Otherwise `as` gives null and the assignments throw
    /// NullReferenceException.
    /// </summary>
    public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
    {
        base.DeepCopyOntoClone(clone);

        (clone as SerializedStepDirStepperHardwareConfiguration).StepPin = StepPin;
        (clone as SerializedStepDirStepperHardwareConfiguration).DirPin = DirPin;
        (clone as SerializedStepDirStepperHardwareConfiguration).ClockwiseIsLow = ClockwiseIsLow;
    }

    /// <summary>
    /// Base fields are compared first. If they match, other must be this type, or the casts yield
    /// null and throw.
    /// </summary>
    public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
    {
        if(!base.IsEquivilent(other))
            return false;

        if ((other as SerializedStepDirStepperHardwareConfiguration).StepPin != StepPin)
            return false;

        if ((other as SerializedStepDirStepperHardwareConfiguration).DirPin != DirPin)
            return false;

        if ((other as SerializedStepDirStepperHardwareConfiguration).ClockwiseIsLow != ClockwiseIsLow)
            return false;

        return true;
    }

    /// <summary>
    /// Returns a blank instance. DeepCopyOntoClone fills its fields afterwards.
    /// </summary>
    public override SerializedMotorHardwareConfiguration CreateClone()
    {
        return new SerializedStepDirStepperHardwareConfiguration();
    }
}
