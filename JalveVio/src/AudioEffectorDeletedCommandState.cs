/*
 * Apply removes the effector's media through AudioManager. Revert restores the effector, then
 * rebuilds each clip's track for it at its saved index. The constructor looks those tracks up in
 * every clip, so it must run while they still exist.
 */
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Undo record for removing an audio track; it is the mirror of the created record, and also
/// keeps the track of each clip that animated it, with its index.
/// </summary>
public class AudioEffectorDeletedCommandState : AudioCommandState
{
    /// <summary>
    /// Maps each clip to a one-entry map holding the removed track and the index it had in that
    /// clip's animationTracks.
    /// </summary>
    public Dictionary<BotAnimationClip, Dictionary<BotAnimationTrack, int>> removedTracks = new Dictionary<BotAnimationClip, Dictionary<BotAnimationTrack, int>>();

    public override void Apply()
    {
        AudioManager.Instance.RemoveMedia(audioEffector.mediaPath);
    }

    public override string GetName()
    {
        return "Audio Track Deleted";
    }

    public override void Revert()
    {
        AudioManager.Instance.RestoreAudioEffector(audioEffector, false);
        foreach (var clipAndTrack in removedTracks)
        {
            foreach (BotAnimationTrack track in clipAndTrack.Value.Keys)
            {
                // The selected clip goes through AnimationManager.AddTrack, while other clips add
                // the track directly.
                if (clipAndTrack.Key == AnimationManager.Instance.selectedAnimationClip)
                {
                    AnimationManager.Instance.AddTrack(track);
                }
                else
                {
                    clipAndTrack.Key.AddTrack(track);
                }
            }
            // Runs after the add, so ChangeTrackIndexes moves the track from wherever it was added
            // back to its saved slot, e.g. index 2.
            clipAndTrack.Key.ChangeTrackIndexes(clipAndTrack.Value);
        }
    }

    public AudioEffectorDeletedCommandState( BotAudioEffector audioEffector) : base()
    {
        this.audioEffector = audioEffector;
        foreach (BotAnimationClip clip in AnimationManager.Instance.animationClips)
        {
            BotAnimationTrack track = clip.GetAnimationTrackForAnimatable(audioEffector);
            // Clips with no track for this effector get no entry and are skipped on undo.
            if (track != null)
            {
                removedTracks[clip] = new Dictionary<BotAnimationTrack, int> { { track, clip.animationTracks.IndexOf(track) } };
            }
        }
    }
}
