/*
 * Shows per-joint simulation results as colored strips lined up beside the animation tracks. Every
 * update comes through HandleEvent. A finished simulation spawns one SimulationTrackView per
 * articulated-joint track, and a cleared one destroys them. Progress events drive the slider,
 * while expansion and zoom changes move the strips vertically and re-sync horizontal scrolling.
 * The warning objects are recomputed after each build or clear.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Ixdevia.UI;
using UnityEngine;
using UnityEngine.UI;

public class AnimationSimulationView : MonoBehaviour, IEventResponder
{
    [SerializeField] GameObject cantSimulateWarning = null;
    [SerializeField] GameObject startSimulateWarning = null;
    [SerializeField] SimulationTrackView trackViewTemplate = null;
    [SerializeField] AnimationTracksView tracksView = null;
    [SerializeField] Slider progressSlider = null;
    [SerializeField] protected ScrollRect scrollRect = null;
    [SerializeField] protected TimeStampView timeStampView = null;

    /// <summary>
    /// Holds the strips cloned by BuildSimulationView; Clear destroys them and swaps in an empty
    /// list, so a rebuild starts from nothing.
    /// </summary>
    List<SimulationTrackView> spawnedTrackViews = new List<SimulationTrackView>();

    public void Awake()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    public void OnDestroy()
    {
        // Deregistration is skipped when the manager instance is null, so destruction never calls
        // into a missing manager.
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_SimulationCleared)
        {
            Clear();
            UpdateWarningStatus();
        }
        else if (baseEvent is UIEvent_SimulationComplete)
        {
            BuildSimulationView();
            UpdateWarningStatus();
        }
        else if (baseEvent is UIEvent_AnimationTrackExpansionChanged )
        {
            UpdateTrackPositions();
        }
        else if (baseEvent is UIEvent_SimulationUpdated simProgress)
        {
            progressSlider.gameObject.SetActive(true);
            progressSlider.value = simProgress.normalizedProgress;
        }
        else if (baseEvent is UIEvent_AnimationTimeFrameZoomChanged)
        {
            // If the scroll matchers have not finished, the scroll update waits for their
            // completion event; UpdateScrollPosition unsubscribes itself, so it runs once.
            if (ScrollListMatcherOrchestrator.instance.MatchersComplete)
            {
                UpdateScrollPosition();
            }
            else
            {
                ScrollListMatcherOrchestrator.OnAllMatchersComplete += UpdateScrollPosition;
            }
        }
    }

    public void HandleSetActive()
    {
        trackViewTemplate.gameObject.SetActive(false);
        UpdateWarningStatus();
        // Strips left from an earlier run are destroyed when no simulation is ready.
        if (!SimulationManager.Instance.SimulationReady)
        {
            Clear();
        }
    }

    public void HandleSetInactive()
    {
    }

    public void Simulate()
    {
        // Results arrive later through the SimulationUpdated and SimulationComplete events, not as
        // a return value.
        SimulationManager.Instance.BeginSimulation();
    }

    private void BuildSimulationView()
    {
        // Enabled so that each Instantiate copy starts active; switched off again at the end.
        trackViewTemplate.gameObject.SetActive(true);
        foreach (BotAnimationTrack botAnimationTrack in AnimationManager.Instance.selectedAnimationClip.animationTracks)
        {
            if (botAnimationTrack.animatable is ArticulationJoint)
            {
                ArticulationJoint articulationJoint = botAnimationTrack.animatable as ArticulationJoint;
                // Joints without an associated node get no strip.
                if (articulationJoint.associatedNode != null)
                {
                    SimulationTrackView newView = Instantiate<SimulationTrackView>(trackViewTemplate, trackViewTemplate.transform.parent, true);
                    (newView.gameObject.transform as RectTransform).anchoredPosition =
                        new Vector2((newView.gameObject.transform as RectTransform).anchoredPosition.x,
                                    tracksView.GetTrackLocalYOffset(botAnimationTrack));
                    var nodeSim = SimulationManager.Instance.GetNodeViewForArticulationJoint(articulationJoint);

                    // Clip length in seconds is frames over FPS, cast to float to avoid integer
                    // division; 600 frames at 30 FPS gives 20.
                    newView.Configure(nodeSim, (float)botAnimationTrack.parentClip.durationInFrames / botAnimationTrack.parentClip.FPS, botAnimationTrack);
                    spawnedTrackViews.Add(newView);
                }
            }
        }
        trackViewTemplate.gameObject.SetActive(false);
    }

    private void UpdateWarningStatus()
    {
        // Both warnings are hidden first, then at most one is shown, and the can't-simulate
        // warning wins over the start warning.
        cantSimulateWarning.SetActive(false);
        startSimulateWarning.SetActive(false);
        if (!SimulationManager.Instance.CouldSimulate)
        {
            cantSimulateWarning.SetActive(true);
        }
        else if (!SimulationManager.Instance.SimulationReady)
        {
            startSimulateWarning.SetActive(true);
            progressSlider.gameObject.SetActive(false);
        }
    }

    private void Clear()
    {
        foreach (SimulationTrackView view in spawnedTrackViews)
        {
            Destroy(view.gameObject);
        }
        spawnedTrackViews = new List<SimulationTrackView>();
    }

    private void UpdateTrackPositions()
    {
        // Only the y offset is recomputed from the tracks view, keeping each strip's x, so strips
        // follow rows that expand or collapse.
        foreach (SimulationTrackView view in spawnedTrackViews)
        {
            (view.gameObject.transform as RectTransform).anchoredPosition =
                        new Vector2((view.gameObject.transform as RectTransform).anchoredPosition.x,
                                    tracksView.GetTrackLocalYOffset(view.associatedAnimationTrack));
        }
    }

    protected virtual void UpdateScrollPosition()
    {
        // Scrolls horizontally to the selected frame's normalized position and keeps the vertical
        // position.
        scrollRect.normalizedPosition = new Vector2(timeStampView.GetNormalizedPositionOfFrame(AnimationManager.Instance.SelectedFrame),
                                                   scrollRect.normalizedPosition.y);

        ScrollListMatcherOrchestrator.OnAllMatchersComplete -= UpdateScrollPosition;
        // Forces the matchers to re-evaluate at the new scroll position before the strips are
        // re-placed.
        ScrollListMatcherOrchestrator.instance.ForceReevaluate(true);
        UpdateTrackPositions();
    }
}
