/*
 * Undo record for pointing an audio effector at another media file. The constructor snapshots its
 * path as oldPath, and the caller sets newPath. Apply and Revert call UpdateMediaPath with the two
 * paths in opposite orders.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango;
using UnityEngine;
public class AudioEffectorPathChangedCommandState : AudioCommandState
{
    public MediaPath oldPath;
    public MediaPath newPath;

    public override void Apply()
    {
        AudioManager.Instance.UpdateMediaPath(oldPath, newPath, false);
    }

    public override string GetName()
    {
        return "Audio Track Path Changed";
    }

    public override void Revert()
    {
        // The arguments are swapped here, going from newPath back to oldPath.
        AudioManager.Instance.UpdateMediaPath(newPath, oldPath, false);
    }

    public AudioEffectorPathChangedCommandState( BotAudioEffector audioEffector) : base()
    {
        this.audioEffector = audioEffector;
        this.oldPath = audioEffector.mediaPath;
    }
}
