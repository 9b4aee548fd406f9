/*
 * Holds the serializable hardware settings for each motor kind: an abstract base with MaxSpeed, an
 * abstract servo layer that adds a PWM range, and concrete pin, I2C and custom variants. Copying
 * takes two steps: CreateClone returns a blank instance of the same concrete type, then
 * DeepCopyOntoClone fills it, each override calling its base first. IsEquivilent follows the same
 * chain, so a mismatch at a lower level returns false before subclass fields are compared. GetPins
 * and GetI2CAddress describe the wiring each variant uses.
 */
using System.Collections.Generic;

public class SerializedCustomMotorHardwareConfiguration : SerializedMotorHardwareConfiguration
{
    /// <summary>
    /// These fields are read and written by CustomMotor's properties, which keep both signals
    /// within 0..32768 and minSignal below maxSignal.
    /// </summary>
    public string identifier;
    public int minSignal;
    public int maxSignal;

    /// <summary>
    /// A custom motor reports no pins, so this list is empty.
    /// </summary>
    public override List<int> GetPins()
    {
        return new List<int>();
    }

    /// <summary>
    /// The clone must come from CreateClone on this type, since the casts below assume it.
    /// </summary>
    public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
    {
        base.DeepCopyOntoClone(clone);
        (clone as SerializedCustomMotorHardwareConfiguration).identifier = identifier;
        (clone as SerializedCustomMotorHardwareConfiguration).minSignal = minSignal;
        (clone as SerializedCustomMotorHardwareConfiguration).maxSignal = maxSignal;
    }

    public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
    {
        // The base call checks the exact type first, so the casts below run only when other is
        // also a custom configuration.
        if (!base.IsEquivilent(other)) { return false; }

        if ((other as SerializedCustomMotorHardwareConfiguration).identifier != identifier) { return false; }
        if ((other as SerializedCustomMotorHardwareConfiguration).minSignal != minSignal) { return false; }
        if ((other as SerializedCustomMotorHardwareConfiguration).maxSignal != maxSignal) { return false; }

        return true;
    }

    public override SerializedMotorHardwareConfiguration CreateClone()
    {
        return new SerializedCustomMotorHardwareConfiguration();
    }
}

public class SerializedI2CServoHardwareConfiguration : SerializedServoHardwareConfiguration
{
    public int I2CAddress;
    public int Pin;

    /// <summary>
    /// Replaces the base class's null with the stored address.
    /// </summary>
    public override int? GetI2CAddress()
    {
        return I2CAddress;
    }

    /// <summary>
    /// Only the single channel pin is reported; the address is exposed separately through
    /// GetI2CAddress.
    /// </summary>
    public override List<int> GetPins()
    {
        List<int> pins = new List<int>();
        pins.Add(Pin);
        return pins;
    }

    public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
    {
        base.DeepCopyOntoClone(clone);
        (clone as SerializedI2CServoHardwareConfiguration).Pin = Pin;
        (clone as SerializedI2CServoHardwareConfiguration).I2CAddress = I2CAddress;
    }

    public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
    {
        // base.IsEquivilent covers type, MaxSpeed and the PWM range before the address and pin are
        // compared.
        if (!base.IsEquivilent(other)) { return false; }

        if ((other as SerializedI2CServoHardwareConfiguration).I2CAddress != I2CAddress) { return false; }
        if ((other as SerializedI2CServoHardwareConfiguration).Pin != Pin) { return false; }

        return true;
    }

    public override SerializedMotorHardwareConfiguration CreateClone()
    {
        return new SerializedI2CServoHardwareConfiguration();
    }
}

public class SerializedI2CStepperHardwareConfiguration : SerializedStepperHardwareConfiguration
{
    public int I2CAddress;
    public int Pin;

    /// <summary>
    /// Same address-and-pin pattern as the I2C servo, on the stepper side of the hierarchy.
    /// </summary>
    public override int? GetI2CAddress()
    {
        return I2CAddress;
    }

    public override List<int> GetPins()
    {
        List<int> pins = new List<int>();
        pins.Add(Pin);
        return pins;
    }

    public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
    {
        base.DeepCopyOntoClone(clone);
        (clone as SerializedI2CStepperHardwareConfiguration).Pin = Pin;
        (clone as SerializedI2CStepperHardwareConfiguration).I2CAddress = I2CAddress;
    }

    public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
    {
        if (!base.IsEquivilent(other)) { return false; }

        if ((other as SerializedI2CStepperHardwareConfiguration).I2CAddress != I2CAddress) { return false; }
        if ((other as SerializedI2CStepperHardwareConfiguration).Pin != Pin) { return false; }

        return true;
    }

    public override SerializedMotorHardwareConfiguration CreateClone()
    {
        return new SerializedI2CStepperHardwareConfiguration();
    }
}

/// <summary>
/// Root of the hierarchy: every variant carries MaxSpeed, declares its pins and, by default,
/// reports no I2C address.
/// </summary>
public abstract class SerializedMotorHardwareConfiguration
{
    public int MaxSpeed;
    public abstract List<int> GetPins();
    public virtual int? GetI2CAddress()
    {
        return null;
    }

    public virtual void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
    {
        // Copies only MaxSpeed; subclasses copy their own fields after calling this.
        clone.MaxSpeed = MaxSpeed;
    }

    public abstract SerializedMotorHardwareConfiguration CreateClone();

    public virtual bool IsEquivilent(SerializedMotorHardwareConfiguration other)
    {
        // An exact runtime type match is required, so a pin servo and an I2C servo never compare
        // equal even when their shared fields match; subclass overrides cast other only after this
        // returns true.
        if(other.GetType() != this.GetType()) { return false; }
        if(other.MaxSpeed != MaxSpeed) { return false; }
        return true;
    }
}

public class SerializedPinServoHardwareConfiguration : SerializedServoHardwareConfiguration
{
    public int Pin;

    public override List<int> GetPins()
    {
        List<int> pins = new List<int>();
        pins.Add(Pin);
        return pins;
    }

    public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
    {
        base.DeepCopyOntoClone(clone);
        (clone as SerializedPinServoHardwareConfiguration).Pin = Pin;
    }

    public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
    {
        if(!base.IsEquivilent(other)){ return false; }
        
        if((other as SerializedPinServoHardwareConfiguration).Pin != Pin) { return false; }

        return true;
    }

    public override SerializedMotorHardwareConfiguration CreateClone()
    {
        return new SerializedPinServoHardwareConfiguration();
    }
}

public class SerializedPinStepperHardwareConfiguration : SerializedStepperHardwareConfiguration
{
    public int Pin0;
    public int Pin1;
    public int Pin2;
    public int Pin3;

    /// <summary>
    /// Returns the four step pins in order, Pin0 to Pin3.
    /// </summary>
    public override List<int> GetPins()
    {
        List<int> pins = new List<int>();
        pins.Add(Pin0);
        pins.Add(Pin1);
        pins.Add(Pin2);
        pins.Add(Pin3);
        return pins;
    }

    public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
    {
        base.DeepCopyOntoClone(clone);
        (clone as SerializedPinStepperHardwareConfiguration).Pin0 = Pin0;
        (clone as SerializedPinStepperHardwareConfiguration).Pin1 = Pin1;
        (clone as SerializedPinStepperHardwareConfiguration).Pin2 = Pin2;
        (clone as SerializedPinStepperHardwareConfiguration).Pin3 = Pin3;
    }

    public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
    {
        if (!base.IsEquivilent(other)) { return false; }

        if ((other as SerializedPinStepperHardwareConfiguration).Pin0 != Pin0) { return false; }
        if ((other as SerializedPinStepperHardwareConfiguration).Pin1 != Pin1) { return false; }
        if ((other as SerializedPinStepperHardwareConfiguration).Pin2 != Pin2) { return false; }
        if ((other as SerializedPinStepperHardwareConfiguration).Pin3 != Pin3) { return false; }

        return true;
    }

    public override SerializedMotorHardwareConfiguration CreateClone()
    {
        return new SerializedPinStepperHardwareConfiguration();
    }

}

/// <summary>
/// Shared layer for servo variants that adds a PWM range; it stays abstract, leaving pins to the
/// pin and I2C subclasses.
/// </summary>
public abstract class SerializedServoHardwareConfiguration : SerializedMotorHardwareConfiguration
{
    public int MinPwm;
    public int MaxPwm;

    public override void DeepCopyOntoClone(SerializedMotorHardwareConfiguration clone)
    {
        base.DeepCopyOntoClone(clone);
        (clone as SerializedServoHardwareConfiguration).MinPwm = MinPwm;
        (clone as SerializedServoHardwareConfiguration).MaxPwm = MaxPwm;
    }

    public override bool IsEquivilent(SerializedMotorHardwareConfiguration other)
    {
        if(!base.IsEquivilent(other)) { return false; }

        // The PWM bounds are compared after the base type and speed check, so any difference in
        // either makes the configurations unequal.
        if((other as SerializedServoHardwareConfiguration).MinPwm != MinPwm) { return false; }
        if((other as SerializedServoHardwareConfiguration).MaxPwm != MaxPwm) { return false; }

        return true;
    }
}
