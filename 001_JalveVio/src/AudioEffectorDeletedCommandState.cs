using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango;
using UnityEngine;
/// <summary>
/// Undo record for removing an audio track; it is the mirror of the created record.
/// </summary>
public class AudioEffectorDeletedCommandState : AudioCommandState
{
    public override void Apply()
    {
        // The removal is keyed by the media path, not by the effector.
        AudioManager.Instance.RemoveMedia(audioEffector.mediaPath);
    }

    public override string GetName()
    {
        return "Audio Track Deleted";
    }

    public override void Revert()
    {
        AudioManager.Instance.RestoreAudioEffector(audioEffector, false);
    }

    public AudioEffectorDeletedCommandState( BotAudioEffector audioEffector) : base()
    {
        this.audioEffector = audioEffector;
    }
}
