/*
 * Undo record for adding an audio track. Apply restores the effector through
 * AudioManager.RestoreAudioEffector with false. Revert removes it by media path.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango;
using UnityEngine;
public class AudioEffectorCreatedCommandState : AudioCommandState
{
    public override void Apply()
    {
        AudioManager.Instance.RestoreAudioEffector( audioEffector, false);
    }

    public override string GetName()
    {
        return "Audio Track Added";
    }

    public override void Revert()
    {
        // Reads the effector's mediaPath at the moment Revert runs; that path is the key
        // RemoveMedia receives.
        AudioManager.Instance.RemoveMedia(audioEffector.mediaPath);
    }

    public AudioEffectorCreatedCommandState( BotAudioEffector audioEffector) : base()
    {
        this.audioEffector = audioEffector;
    }
}
