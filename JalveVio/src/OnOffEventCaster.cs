/*
 * Event caster whose state is a single on/off flag. It creates OnOffAnimationTrack tracks and
 * registers an OnOffEventCasterHardwareConfiguration with the serial controller. That
 * configuration's callback reads the on value from the driver's current target or from an override
 * target. onAtHome is reset to false on creation and copied on duplication.
 */
using BotTangoSerial;
using System;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Newtonsoft.Json;

public class OnOffEventCaster : EventCaster
{
    public bool onAtHome = false;

    public override BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        return new OnOffAnimationTrack(this, parentClip);
    }

    public override void CreateSerialEffector()
    {
        // The previous effector is destroyed before the field is replaced and the new one is
        // started.
        if (serialEffector != null)
        {
            DestroyCurrentSerialEffector();
        }

        serialEffector = serialController.AddEventCaster(GenerateSerialHardwareConfiguration() as OnOffEventCasterHardwareConfiguration);
        serialEffector.Start();
    }

    public override BotTangoSerial.ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        // The lambda is evaluated whenever the serial layer calls it, so without an override it
        // reports the target current at that moment, not the one at creation.
        return new OnOffEventCasterHardwareConfiguration(userSetIdentifier, () =>
        {
            if(overrideStartingTarget == null)
            {
                return (animatableDriver.GetCurrentTarget() as OnOffDriverTarget).on;
            }
            else
            {
                return (overrideStartingTarget as OnOffDriverTarget).on;
            }
        });
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<OnOffEventCasterView>();

        if (Name == String.Empty)
        {
            Name = "On Off Event";
        }

        base.AttachView(instantiatedView, arguments);
    }

    public override void InitAsNew(Vector3 startingHomeLocalPos, Quaternion startingHomeLocalRot)
    {
        base.InitAsNew(startingHomeLocalPos, startingHomeLocalRot);
        // Set after the base initialization so a new caster starts off at home.
        onAtHome = false;
    }

    public override void DeepCopyFieldsOntoPart(Part clone, bool rename)
    {
        base.DeepCopyFieldsOntoPart(clone, rename);
        (clone as OnOffEventCaster).onAtHome = onAtHome;
    }

    public override Part CreateDuplicate()
    {
        return new OnOffEventCaster();
    }
}
