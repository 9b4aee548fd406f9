/*
 * Undo record for removing markers, the mirror of the created record. Apply deletes the saved
 * markers from the clip and from each track, and Revert restores them. The clip step runs first in
 * both directions.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango;

public class AnimationMarkersDeletedCommandState : AnimationCommandState
{
    //I keep track of markers by their track so that I can quickly re-add them
    public Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToMarkers;
    /// <summary>
    /// Markers placed on the clip itself rather than on any track.
    /// </summary>
    public List<AnimationMarker> clipMarkers;
    public BotAnimationClip clip;

    public override void Apply()
    {
        // With a null clip, the clip step is skipped and only the track lists are handled.
        if (clip != null)
        {
            clip.DeleteMarkers(clipMarkers);
        }

        foreach (BotAnimationTrack track in tracksToMarkers.Keys)
        {
            track.DeleteMarkers(tracksToMarkers[track]);
        }
    }

    public override string GetName()
    {
        return "Animation Markers Deleted";
    }

    public override void Revert()
    {
        if(clip != null)
        {
            clip.RestoreMarkers(clipMarkers);
        }

        // Tracks are restored one at a time, in dictionary order, each with its whole saved list.
        foreach (BotAnimationTrack track in tracksToMarkers.Keys)
        {
            track.RestoreMarkers(tracksToMarkers[track]);
        }
    }
    public AnimationMarkersDeletedCommandState(Dictionary<BotAnimationTrack, List<AnimationMarker>> markers, List<AnimationMarker> clipMarkers, BotAnimationClip clip) : base()
    {
        this.tracksToMarkers = markers;
        this.clipMarkers = clipMarkers;
        this.clip = clip;
    }
}
