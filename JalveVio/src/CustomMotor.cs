/*
 * Models a motor with a user-set identifier and an integer signal range, minSignal to maxSignal
 * within 0..32768, kept in a SerializedCustomMotorHardwareConfiguration; the home signal is held
 * on the motor itself. Setting the minimum or maximum clamps the value against the other bound,
 * re-clamps the home signal and refreshes the serial hardware configuration.
 * GenerateSerialHardwareConfiguration gives the serial layer a function that turns a 0..1 movement
 * into a signal by linear interpolation across that range. CreateSerialEffector registers that
 * configuration with the serial controller and starts it.
 */
using System;
using JalveVio.Bottango.Articulation;
using BotTangoSerial;
using UnityEngine;
using Newtonsoft.Json;

public class CustomMotor : Motor
{    
    /// <summary>
    /// Backing store for HomeSignal, held on the motor rather than in the serialized hardware
    /// configuration.
    /// </summary>
    protected int _homeSignal;

    [JsonIgnore]
    public int MinimumSignal
    {
        get { return (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).minSignal; }
        // The checks run in order, so a later one wins: with maxSignal 1000, a value of 1200
        // becomes 999 and -5 becomes 0.
        set
        {
            // minSignal >= 0;
            if (value < 0) { value = 0; }
            // minSignal < maxSignal
            if (value >= MaximumSignal) { value = MaximumSignal - 1; }
            // minSignal <= 32768
            if (value > 32768) { value = 32768; }

            (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).minSignal = value;

            // Raising the minimum to 600 turns a home of 500 into 600 here.
            HomeSignal = HomeSignal; // ensures home signal validity check
            RefreshSerialHardwareConfiguration();
        }
    }

    [JsonIgnore]
    public int MaximumSignal
    {
        get { return (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).maxSignal; }
        // Mirrors MinimumSignal: with minSignal 200, a value of 100 becomes 201 and 40000 becomes
        // 32768.
        set
        {            
            // maxSignal >= 0;
            if (value < 0) { value = 0; }
            // maxSignal > minSignal
            if (value <= MinimumSignal) { value = MinimumSignal + 1; }
            // maxSignal <= 32768
            if (value > 32768) { value = 32768; }

            (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).maxSignal = value;

            // Lowering the maximum to 300 turns a home of 500 into 300 here.
            HomeSignal = HomeSignal; // ensures home signal validity check
            RefreshSerialHardwareConfiguration();
        }
    }

    public int HomeSignal
    {
        get { return _homeSignal; }
        // Once initialized, values are clamped into minSignal..maxSignal, so with a range of
        // 0..1000 a value of 1500 is stored as 1000.
        set
        {
            // if home signal isn't initialized, then just save value
            if(!initialized)
            {
                _homeSignal = value;
                return;
            }

            // homeSignal >= minSignal
            if (value < MinimumSignal) { value = MinimumSignal; }
            // homeSignal <= maxSignal
            if (value > MaximumSignal) { value = MaximumSignal; }
            // homeSignal <= 32768
            if (value > 32768) { value = 32768; }

            _homeSignal = value;
        }
    }

    public string IdentifierString
    {
        get { return (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).identifier; }
        set
        {
            (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).identifier = value;
            RefreshSerialHardwareConfiguration();
        }
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        // The configuration object is created first because every signal property reads through
        // it. Its fields are then written directly, bypassing the setters along with their refresh
        // and home re-clamp.
        serializedMotorHardwareConfiguration = new SerializedCustomMotorHardwareConfiguration();
        serializedMotorHardwareConfiguration.MaxSpeed = 3000;

        (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).minSignal = 0;
        (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).maxSignal = 1000;
        (serializedMotorHardwareConfiguration as SerializedCustomMotorHardwareConfiguration).identifier = "myMotor";

        // 500 lies inside the 0..1000 range just written, so 500 is stored whether or not the
        // setter clamps.
        HomeSignal = 500;

        hornRange = 360;
        hornClockwise = true;

        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<CustomMotorView>();

        if (Name == String.Empty)
        {
            Name = "Custom Motor";
        }

        base.AttachView(instantiatedView, arguments);
    }

    /// <summary>
    /// With the default range of 0 to 1000, this returns 1000.
    /// </summary>
    public override float GetSignalSizeDelta()
    {
        return MaximumSignal - MinimumSignal;
    }

    public override void CreateSerialEffector()
    {
        // The old effector is torn down before the field is replaced and the new one is started.
        if (serialEffector != null)
        {
            DestroyCurrentSerialEffector();
        }

        serialEffector = serialController.AddCustomMotor(GenerateSerialHardwareConfiguration() as CustomMotorHardwareConfiguration);
        serialEffector.Start();
    }

    public override Part CreateDuplicate()
    {
        return new CustomMotor();
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        // Home is copied through the setter after the base copy, so it is clamped against the
        // clone's range if the clone is initialized.
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as CustomMotor).HomeSignal = HomeSignal;
    }

    public override string GetEffectorStatusDescription()
    {
        // Only three statuses get motor-specific text; any other status falls through to the base
        // description.
        switch(GetEffectorStatus())
        {
            case EffectorStatus.EffectorNotLive:
                return "This motor is not live.";
            case EffectorStatus.DriverNotLive:
                return "This motor's driver \"" + serialController.Name + "\" is not live.";
            case EffectorStatus.LiveAndSynced:
                return "This motor is live.";
        }
        return base.GetEffectorStatusDescription();
    }

    public override void SetLive(bool live)
    {
        base.SetLive(live);
        synchronized = this.live; // custom motors are synchronized to the current "live" value always
    }

    public override string GetSignalDescription()
    {
        return "Signal";
    }

    public override BotTangoSerial.ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        // The signal is computed each time the function is invoked, not now, so without an
        // override it follows the driver's target at call time. For example, movement 0.25 on a
        // 0..1000 range gives 250 after rounding.
        Func<int> signalFunc = () => {
            if(overrideStartingTarget == null)
            {
                return Mathf.RoundToInt(Mathf.Lerp(MinimumSignal, MaximumSignal, (GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement));
            }
            else
            {
                return Mathf.RoundToInt(Mathf.Lerp(MinimumSignal, MaximumSignal, (overrideStartingTarget as MovementDriverTarget).targetMovement));
            }
        };
        
        return new CustomMotorHardwareConfiguration(IdentifierString, MinimumSignal, MaximumSignal, MaxSpeed, signalFunc);
    }
    /// <summary>
    /// Reports always synchronized, matching SetLive, which ties synchronized to live.
    /// </summary>
    protected override bool AlwaysSynchronized()
    {
        return true;
    }
    
    public override int GetMinSignal()
    {
        return MinimumSignal;
    }

    public override void SetMinSignal(int signal)
    {
        MinimumSignal = signal;
    }

    public override int GetMaxSignal()
    {
        return MaximumSignal;
    }

    public override void SetMaxSignal(int signal)
    {
        MaximumSignal = signal;
    }

    public override int GetHomeSignal()
    {
        return HomeSignal;
    }

    public override void SetHomeSignal(int signal)
    {
        HomeSignal = signal;
    }
}
