/*
 * Models an event part whose value is a continuous movement between 0 and 1 and sends it to serial
 * hardware. HomeMovement is clamped to 0–1. MaxNormalizedSpeed is kept positive and pushes every
 * change to the hardware configuration. The configuration carries the user identifier, the speed,
 * and a callback that reads the starting movement when the configuration calls it. The animatable
 * driver uses the speed and the jog multiplier to turn a movement distance into a duration.
 */
using BotTangoSerial;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class CurvedEventCaster : EventCaster
{
    /// <summary>
    /// With the default of 0.5, a jog move takes twice as long as the same move at maximum speed,
    /// because the driver divides the duration by this multiplier.
    /// </summary>
    float jogSpeedMultiplier = .5f;
    private float _homeMovement;
    private float _maxNormalizedSpeed;
    public float HomeMovement
    {
        get { return _homeMovement; }
        set
        {
            float clampedMovement = Mathf.Clamp(value, 0f, 1f);
            _homeMovement = clampedMovement;
        }
    }
    public float MaxNormalizedSpeed
    {
        get { return _maxNormalizedSpeed; }
        set
        {
            // Non-positive speeds become 0.001 so the driver's division by this speed stays
            // finite; a speed of 0 would otherwise give an infinite duration.
            if (value <= 0f) value = .001f;
            _maxNormalizedSpeed = value;
            // Runs on every assignment, including the one in InitAsNew, so the serial side always
            // reflects the current speed.
            RefreshSerialHardwareConfiguration();
        }
    }
    public float JogSpeedMultiplier
    {
        get { return jogSpeedMultiplier; }
        set 
        {
            // The lower bound of 0.01 keeps the driver's divisor positive; at that value a jog
            // lasts 100 times the maximum-speed duration.
            value = Mathf.Clamp(value, .01f, 1f);
            jogSpeedMultiplier = value;
        }
    }
    public override BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        return new MovementAnimationTrack(this, parentClip, false);
    }

    public override void CreateSerialEffector()
    {
        // Any existing effector is torn down first. A new one is then registered with the
        // controller from a freshly generated configuration and started.
        if (serialEffector != null)
        {
            DestroyCurrentSerialEffector();
        }
        serialEffector = serialController.AddEventCaster(GenerateSerialHardwareConfiguration() as CurvedEventCasterHardwareConfiguration);
        serialEffector.Start();
    }

    public override ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        // The lambda runs later, when the configuration calls it, and reads the driver's current
        // target at that moment. Passing an override fixes the start to that target instead; both
        // are cast to MovementDriverTarget.
        return new CurvedEventCasterHardwareConfiguration(
            userSetIdentifier,
            MaxNormalizedSpeed,
            () => (overrideStartingTarget == null ? 
                    (animatableDriver.GetCurrentTarget() as MovementDriverTarget).targetMovement : 
                    (overrideStartingTarget as MovementDriverTarget).targetMovement));
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<CurvedEventCasterView>();
        // A default name is assigned only when the name is empty, so names that were already set
        // are kept.
        if (Name == string.Empty)
        {
            Name = "Curved Event";
        }
        base.AttachView(instantiatedView, arguments);
    }
    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        // Setting MaxNormalizedSpeed here also refreshes the hardware configuration through its
        // setter.
        MaxNormalizedSpeed = 1f;
        HomeMovement = 0f;
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        // Speed and home movement are copied through their setters, so the clone's clamping and
        // configuration refresh run as well.
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as CurvedEventCaster).MaxNormalizedSpeed = MaxNormalizedSpeed;
        (clone as CurvedEventCaster).HomeMovement = HomeMovement;
    }
    public override Part CreateDuplicate()
    {
        return new CurvedEventCaster();
    }
    public override float? GetMaxNormalizedMovementPerSecond()
    {
        return MaxNormalizedSpeed;
    }
}
