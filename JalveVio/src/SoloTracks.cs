/*
 * Keeps the soloed track list. Every change goes through SetSoloedTracks, which drops nulls and
 * duplicates, compares the new list with the old one, replaces it, and sends the change event only
 * when some track was added or removed.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// The tracks shown on their own in the keyframe views. Every change that adds or removes a track
/// sends UIEvent_SoloTrackSelectionChanged with the added, removed and current tracks.
/// </summary>
public class SoloTracks
{
    /// <summary>
    /// Replaced by a new list on each change rather than edited in place.
    /// </summary>
    public List<BotAnimationTrack> soloedTracks { get; private set; } = new List<BotAnimationTrack>();

    public void AddSoloTracks(List<BotAnimationTrack> tracks)
    {
        List<BotAnimationTrack> newTracks = new List<BotAnimationTrack>(soloedTracks);
        foreach (BotAnimationTrack track in tracks)
        {
            if (!newTracks.Contains(track))
            {
                newTracks.Add(track);
            }
        }
        SetSoloedTracks(newTracks);
    }

    public void RemoveSoloTracks(List<BotAnimationTrack> tracks)
    {
        // Keeps the remaining tracks in their existing order.
        SetSoloedTracks(soloedTracks.FindAll(track => !tracks.Contains(track)));
    }

    public void SetSoloedTracks(List<BotAnimationTrack> tracks)
    {
        List<BotAnimationTrack> newTracks = new List<BotAnimationTrack>();
        foreach (BotAnimationTrack track in tracks)
        {
            if (track != null && !newTracks.Contains(track))
            {
                newTracks.Add(track);
            }
        }

        // Both differences are taken before the swap because each needs the old list; old [A,B]
        // and new [B,C] give added [C] and removed [A].
        List<BotAnimationTrack> added = newTracks.FindAll(track => !soloedTracks.Contains(track));
        List<BotAnimationTrack> removed = soloedTracks.FindAll(track => !newTracks.Contains(track));
        soloedTracks = newTracks;

        // A reorder alone, such as [A,B] to [B,A], still replaces the list but sends no event.
        if (added.Count > 0 || removed.Count > 0)
        {
            EventsManager.Instance.SendEvent(new UIEvent_SoloTrackSelectionChanged(added, removed, new List<BotAnimationTrack>(soloedTracks)));
        }
    }

    /// <summary>
    /// Solos the tracks selected in the track list.
    /// </summary>
    public void SetSoloedTracksToCurrentTrackSelection()
    {
        List<BotAnimationTrack> selectedTracks = new List<BotAnimationTrack>();
        // Selectables that are not tracks are skipped.
        foreach (ISelectable selectable in StudioSelectionManager.Instance.AnimationTrackSelectionSet.currentSelection)
        {
            if (selectable is BotAnimationTrack track)
            {
                selectedTracks.Add(track);
            }
        }
        SetSoloedTracks(selectedTracks);
    }

    public void Clear()
    {
        SetSoloedTracks(new List<BotAnimationTrack>());
    }
}
