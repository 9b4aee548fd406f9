using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// The animate panel that holds the ruler, the track list and the dope, graph and simulate views.
/// It configures and draws the ruler when it comes up, follows which view is active from the
/// view-entered events (showing or hiding the track list's rows to match), and passes track
/// changes on to its keyframe views.
/// </summary>
public class AnimationPanel : MonoBehaviour, IEventResponder
{
    [SerializeField] private List<AnimationKeyframesView> keyframesViews = new List<AnimationKeyframesView>();
    [SerializeField] private TimeStampView timeStampView;
    /// <summary>
    /// The track list; a panel without one only follows the active view.
    /// </summary>
    [SerializeField] private AnimationTracksView tracksView;

    public ActiveAnimationView activeAnimationView = ActiveAnimationView.Dope;

    public bool InDope
    {
        get { return activeAnimationView == ActiveAnimationView.Dope; }
    }

    public bool InGraph
    {
        get { return activeAnimationView == ActiveAnimationView.Graph; }
    }

    public bool InSimulate
    {
        get { return activeAnimationView == ActiveAnimationView.Simulate; }
    }

    private void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void Start()
    {
        timeStampView.Configure();
        timeStampView.Redraw();
    }

    private void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AnimationViewEnteredDope)
        {
            activeAnimationView = ActiveAnimationView.Dope;
            if (tracksView != null)
            {
                tracksView.EnterDope();
            }
        }
        else if (baseEvent is UIEvent_AnimationViewEnteredGraph)
        {
            activeAnimationView = ActiveAnimationView.Graph;
            if (tracksView != null)
            {
                tracksView.EnterGraph();
            }
        }
        else if (baseEvent is UIEvent_AnimationViewEnteredSimulate)
        {
            activeAnimationView = ActiveAnimationView.Simulate;
            if (tracksView != null)
            {
                tracksView.EnterSimulate();
            }
        }
    }

    /// <summary>
    /// The movement tracks a dimensional track is made of (X, Y, then Z where present), preceded by
    /// the dimensional track itself when includeDimensionalTrack is set.
    /// </summary>
    public List<BotAnimationTrack> GetTracksForDimensionalTrack(DimensionalAnimationTrack track, bool includeDimensionalTrack)
    {
        List<BotAnimationTrack> tracks = new List<BotAnimationTrack>();
        if (includeDimensionalTrack)
        {
            tracks.Add(track);
        }
        tracks.AddRange(track.GetAllInternalTracks());
        return tracks;
    }

    public void HandleTrackAdded(BotAnimationTrack track)
    {
        foreach (AnimationKeyframesView view in keyframesViews)
        {
            view.HandleTrackAdded(track);
        }
    }

    public void HandleTracksRemoved(List<BotAnimationTrack> tracks)
    {
        foreach (AnimationKeyframesView view in keyframesViews)
        {
            view.HandleTracksRemoved(tracks);
        }
    }

    public void HandleTrackIndexChanged()
    {
        foreach (AnimationKeyframesView view in keyframesViews)
        {
            view.HandleTracksIndexesChanged();
        }
    }
}
