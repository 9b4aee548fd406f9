/*
 * Base class for event-style effector parts that carry a user-set identifier and are animated by
 * an EventCasterAnimatableDriver. Such parts never accept children. They map effector status to
 * event-specific text, and copying one registers the clone with the same serial controller.
 */
using JalveVio.Bottango;
using UnityEngine;
using JalveVio.Bottango.Articulation;
using BotTangoSerial;

public abstract class EventCaster : EffectorPart
{
    public string userSetIdentifier = "myEvent";

    protected EventCaster() { }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        // The driver is created after base initialization; its constructor immediately reads the
        // subclass's home value to seed the current target.
        animatableDriver = new EventCasterAnimatableDriver(this);
    }

    public override void InitAsRestored()
    {
        base.InitAsRestored();
        // Restored parts get a fresh driver only when none exists yet, so an existing driver is
        // kept.
        if(animatableDriver == null)
        {
            animatableDriver = new EventCasterAnimatableDriver(this);
        }
    }

    public override bool CanBeParent()
    {
        return false;
    }

    public override string GetEffectorStatusDescription()
    {
        // Statuses not listed here fall back to the base description.
        switch (GetEffectorStatus())
        {
            case EffectorStatus.EffectorNotLive:
                return "This custom event is not live.";
            case EffectorStatus.DriverNotLive:
                return "This custom event's driver \"" + serialController.Name + "\" is not live.";
            case EffectorStatus.LiveAndSynced:
                return "This custom event is live.";
            default:
                return base.GetEffectorStatusDescription();
        }
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as EventCaster).userSetIdentifier = userSetIdentifier;
        // Registers the clone as an effector in the metadata entry for this part's serial
        // controller.
        SerialCommsManager.Instance.controllerMetaData[serialController].AddEffector(clone as EffectorPart);
    }
}
