/*
 * Undo record for adding markers. It holds the new markers grouped by track, plus any placed on
 * the clip itself. Revert deletes them all and Apply restores them, so the same marker objects
 * move in and out.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango;

public class AnimationMarkersCreatedCommandState : AnimationCommandState
{
    /// <summary>
    /// Each key's list is handed whole to that track's RestoreMarkers or DeleteMarkers.
    /// </summary>
    public Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToMarkers;

    public BotAnimationClip clip;
    private List<AnimationMarker> clipMarkers;

    public override void Apply()
    {
        foreach (BotAnimationTrack track in tracksToMarkers.Keys)
        {    
            track.RestoreMarkers(tracksToMarkers[track]);
        }
        // An empty clip list skips the clip call, but the list itself must not be null, since
        // Count is read in both directions.
        if (clipMarkers.Count > 0)
        {
            clip.RestoreMarkers(clipMarkers);
        }
    }

    public override string GetName()
    {
        return "Animation Marker Created";
    }

    public override void Revert()
    {
        foreach (BotAnimationTrack track in tracksToMarkers.Keys)
        {
            track.DeleteMarkers(tracksToMarkers[track]);
        }
        if (clipMarkers.Count > 0)
        {
            clip.DeleteMarkers(clipMarkers);
        }
    }

    public AnimationMarkersCreatedCommandState(Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToMarkers, BotAnimationClip clip, List<AnimationMarker> clipMarkers) : base()
    {
        this.tracksToMarkers = tracksToMarkers;
        this.clip = clip;
        this.clipMarkers = clipMarkers;
    }
}
