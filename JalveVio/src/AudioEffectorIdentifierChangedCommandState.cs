/*
 * Undo record for an audio effector's user-set identifier. The constructor snapshots the current
 * identifier, and the caller fills newIdentifer. Apply and Revert each write their value, then
 * take the effector out of live mode.
 */
using BotTangoSerial;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;

public class AudioEffectorIdentifierChangedCommandState : AudioCommandState
{
    public string oldIdentifer;
    public string newIdentifer;

    public AudioEffectorIdentifierChangedCommandState(BotAudioEffector audioEffector) : base()
    {
        this.audioEffector = audioEffector;
        this.oldIdentifer = audioEffector.userSetIdentifier;
    }

    public override void Apply()    
    {
        audioEffector.userSetIdentifier = newIdentifer;
        // Live is turned off and announced with UIEvent_EffectorLiveChanged on every change,
        // whether or not the effector was live.
        audioEffector.SetLive(false);
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(audioEffector, false));
    }

    public override string GetName()
    {
        return "Audio Identifier Changed";
    }

    public override void Revert()
    {
        audioEffector.userSetIdentifier = oldIdentifer;
        audioEffector.SetLive(false);
        JalveVio.Core.Events.EventsManager.Instance.SendEvent(new UIEvent_EffectorLiveChanged(audioEffector, false));
    }
}
