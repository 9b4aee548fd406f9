/*
 * Event caster for one-shot triggers. It creates TriggerAnimationTrack tracks and registers a
 * TriggerEventCasterHardwareConfiguration, built from the user-set identifier, with the serial
 * controller, replacing and restarting any existing effector.
 */
using BotTangoSerial;
using System;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class TriggerEventCaster : EventCaster
{
    public override BotAnimationTrack CreateNewTrack(BotAnimationClip parentClip)
    {
        return new TriggerAnimationTrack(this, parentClip);
    }

    public override void CreateSerialEffector()
    {
        // The old effector is destroyed before the field is replaced and the new one is started.
        if (serialEffector != null)
        {
            DestroyCurrentSerialEffector();
        }

        serialEffector = serialController.AddEventCaster(GenerateSerialHardwareConfiguration() as TriggerEventCasterHardwareConfiguration);
        serialEffector.Start();
    }

    public override BotTangoSerial.ISerialHardwareConfiguration GenerateSerialHardwareConfiguration(IAnimatableDriverTarget overrideStartingTarget = null)
    {
        // The configuration carries only the identifier; no starting target value is passed to it.
        return new TriggerEventCasterHardwareConfiguration(userSetIdentifier);
    }

    public override void AttachView(GameObject instantiatedView, PartSpawnArguments arguments)
    {
        partView = instantiatedView.AddComponent<TriggerEventCasterView> ();

        if (Name == String.Empty)
        {
            Name = "Trigger Event";
        }

        base.AttachView(instantiatedView, arguments);
    }

    public override Part CreateDuplicate()
    {
        return new TriggerEventCaster();
    }
}
