/*
 * Undo record for moving an audio effector to another serial controller. The constructor reads the
 * effector's current controller as oldDriver. Apply and Revert register the effector with the new
 * or the old one.
 */
using BotTangoSerial;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using UnityEngine;

public class AudioClipControllerChangedCommandState : AudioCommandState
{
    public SerialController oldDriver;
    public SerialController newDriver;

    public AudioClipControllerChangedCommandState(BotAudioEffector audioEffector, SerialController newDriver) : base()
    {
        this.audioEffector = audioEffector;
        // Read at construction, so the record must be built before the controller is changed.
        this.oldDriver = audioEffector.serialController;
        this.newDriver = newDriver;
    }

    public override void Apply()
    {
        audioEffector.RegisterWithSerialController(newDriver);
    }

    public override string GetName()
    {
        return "Audio Controller Changed";
    }

    public override void Revert()
    {
        audioEffector.RegisterWithSerialController(oldDriver);
    }
}
