/*
 * Spawns marker views for the markers of expanded animation tracks and keeps them positioned as
 * the clip, zoom, view mode, track expansion, marker edits and undo state change. Each track gets
 * its own parent RectTransform cloned from trackParentTemplate and placed at that track's y offset
 * from AnimationTracksView. Markers sit inside that parent at y 0, with x from TimeStampView for
 * the marker's frame. spawnedMarkers and spawnedTrackParents hold everything spawned, and Clear
 * destroys it all on clip reset.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class DopeMarkersView : MonoBehaviour, IEventResponder {
    [SerializeField] private AnimationMarkerView animationMarkerViewTemplate = default;
    [SerializeField] private RectTransform trackParentTemplate = default;
    [SerializeField] private JalveVio.Bottango.UI.TimeStampView timeStampView = default;
    [SerializeField] private AnimationTracksView tracksView = default;

    private const float yOffset = 0;
    /// <summary>
    /// Height given to parents of audio tracks, whose row differs from the template height.
    /// </summary>
    private const float ySizeAudio = 45f;

    /// <summary>
    /// One spawned parent per track, created lazily by AddMarkers or by expansion with no markers.
    /// </summary>
    private Dictionary<BotAnimationTrack, RectTransform> spawnedTrackParents = new Dictionary<BotAnimationTrack, RectTransform>();
    /// <summary>
    /// Every live marker view across all tracks. Lookups by marker scan this list.
    /// </summary>
    private List<AnimationMarkerView> spawnedMarkers = new List<AnimationMarkerView>();

    public void Start() {
        EventsManager.Instance.RegisterResponder(this);

        // Draws the markers that already exist for tracks expanded at startup.
        foreach (BotAnimationTrack track in tracksView.GetExpandedTracks()) {
            AddMarkers(track.markers, tracksView.GetTrackLocalYOffset(track));
        }
    }

    public void OnEnable() {

    }

    public void OnDestroy() {
        if (EventsManager.Instance != null) {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public void HandleEvent(BaseEvent baseEvent) {

        switch (baseEvent) {
            // Everything spawned belongs to the old clip, so it is all destroyed.
            case JalveVio.Bottango.UI.UIEvent_ResetForAnimationClip _: {
                    Clear();
                    break;
                }
            case JalveVio.Bottango.UI.UIEvent_ReadyToDrawBotAnimationClip _: {
                    foreach (BotAnimationTrack track in tracksView.GetExpandedTracks()) {
                        AddMarkers(track.markers, tracksView.GetTrackLocalYOffset(track));
                    }
                    break;
                }
            case JalveVio.Bottango.UI.UIEvent_AnimationMarkersAdded e: {
                    Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToMarkers = new Dictionary<BotAnimationTrack, List<AnimationMarker>>();

                    foreach (AnimationMarker marker in e.markers) {
                        // Markers with no parent track are skipped, and so are markers already
                        // shown, so no marker gets a second view. Grouping by track lets each
                        // track's y offset be looked up once.
                        if (marker.parentTrack != null && GetViewForMarker(marker) == null) {
                            if (!tracksToMarkers.ContainsKey(marker.parentTrack)) {
                                tracksToMarkers.Add(marker.parentTrack, new List<AnimationMarker>());
                            }
                            tracksToMarkers[marker.parentTrack].Add(marker);
                        }
                    }

                    foreach (BotAnimationTrack track in tracksToMarkers.Keys) {
                        AddMarkers(tracksToMarkers[track], tracksView.GetTrackLocalYOffset(track));
                    }

                    break;
                }
            case JalveVio.Bottango.UI.UIEvent_AnimationMarkersRemoved e: {
                    foreach (AnimationMarker marker in e.markers) {

                        AnimationMarkerView viewToRemove = GetViewForMarker(marker);
                        if (viewToRemove != null) {
                            Destroy(viewToRemove.gameObject);
                            spawnedMarkers.Remove(viewToRemove);
                        }
                    }
                    break;
                }
            // These cases change the time-to-x mapping or the layout, so every marker's x and
            // sibling order are recomputed.
            case JalveVio.Bottango.UI.UIEvent_AnimationTimeFrameZoomChanged _:
            case JalveVio.Bottango.UI.UIEvent_AnimationViewEnteredGraph _:
            case JalveVio.Bottango.UI.UIEvent_AnimationViewEnteredDope _:
            case JalveVio.Bottango.UI.UIEvent_AnimationViewEnteredSimulate _: {
                    UpdateAllMarkerPositions();
                    break;
                }
            case JalveVio.Bottango.UI.UIEvent_AnimationMarkersChanged e: {
                    // A marker change with no track cannot be matched to spawned views and is
                    // ignored.
                    if (e.animationTrack == null) break;
                    UpdateTrackMarkerPositions(e.animationTrack);
                    break;
                }
            case JalveVio.Bottango.UI.UIEvent_AnimationTrackExpansionChanged e: {
                    // Expanding a track with markers spawns only the views it lacks. Expanding one
                    // without markers still creates its parent, so the row exists. Collapsing
                    // destroys the track's marker views and its parent.
                    if (e.isExpanded && e.targetTrack.markers.Count > 0) {
                        List<AnimationMarker> markersToAdd = new List<AnimationMarker>();
                        foreach (AnimationMarker marker in e.targetTrack.markers) {
                            if (GetViewForMarker(marker) == null) {
                                markersToAdd.Add(marker);
                            }
                        }
                        AddMarkers(markersToAdd, tracksView.GetTrackLocalYOffset(e.targetTrack));
                    }
                    else if (e.isExpanded) {
                        if (!spawnedTrackParents.ContainsKey(e.targetTrack)) {
                            RectTransform newParent = Instantiate(trackParentTemplate, trackParentTemplate.parent);
                            newParent.gameObject.SetActive(true);
                            spawnedTrackParents.Add(e.targetTrack, newParent);

                            if (e.targetTrack is AudioAnimationTrack) {
                                newParent.SetHeight(ySizeAudio, CoordinateSystem.parentLocal, false);
                                newParent.GetComponent<Image>().enabled = false;
                            }

                            newParent.anchoredPosition = new Vector2(0, tracksView.GetTrackLocalYOffset(e.targetTrack));
                        }
                    }
                    else if (!e.isExpanded) {
                        foreach (AnimationMarker marker in e.targetTrack.markers) {
                            AnimationMarkerView viewToRemove = GetViewForMarker(marker);
                            if (viewToRemove != null) {
                                Destroy(viewToRemove.gameObject);
                                spawnedMarkers.Remove(viewToRemove);
                            }
                        }
                        if (spawnedTrackParents.ContainsKey(e.targetTrack)) {
                            Destroy(spawnedTrackParents[e.targetTrack].gameObject);
                            spawnedTrackParents.Remove(e.targetTrack);
                        }
                    }

                    // Expanding or collapsing one track shifts the y offsets of others, so every
                    // parent is repositioned.
                    UpdateAllParentPositions();
                    break;
                }
            case JalveVio.Bottango.UI.UIEvent_UndoStackChanged e: {
                    if (StudioUndo.CommandStateIsOrContainsType<AnimationMarkerEditedCommandState>(e.commandState)) {
                        // Only change types other than Register reposition the markers, and they
                        // reposition all of them.
                        if (e.stackChangeType != JalveVio.Bottango.UI.UIEvent_UndoStackChanged.StackChangeType.Register) {
                            UpdateAllMarkerPositions();
                        }
                    }
                    break;
                }
        }
    }

    private void Clear() {
        foreach (AnimationMarkerView marker in spawnedMarkers) {
            Destroy(marker.gameObject);
        }
        // New collections replace the old ones, since destroyed views must not stay listed.
        spawnedMarkers = new List<AnimationMarkerView>();

        foreach (BotAnimationTrack track in spawnedTrackParents.Keys) {
            Destroy(spawnedTrackParents[track].gameObject);
        }
        spawnedTrackParents = new Dictionary<BotAnimationTrack, RectTransform>();
    }

    private void AddMarkers(List<AnimationMarker> markers, float y) {

        Dictionary<BotAnimationTrack, List<AnimationMarker>> tracksToMarkers = new Dictionary<BotAnimationTrack, List<AnimationMarker>>();

        foreach (AnimationMarker marker in markers) {
            // Markers are grouped by parent track. A null parentTrack would throw here, and the
            // event path filters those out before calling.
            if (!tracksToMarkers.ContainsKey(marker.parentTrack)) {
                tracksToMarkers.Add(marker.parentTrack, new List<AnimationMarker>());
            }
            tracksToMarkers[marker.parentTrack].Add(marker);
        }


        foreach (BotAnimationTrack track in tracksToMarkers.Keys) {
            if (!spawnedTrackParents.ContainsKey(track)) {
                RectTransform newParent = Instantiate(trackParentTemplate, trackParentTemplate.parent);
                newParent.gameObject.SetActive(true);
                spawnedTrackParents.Add(track, newParent);

                // Audio track parents get the audio height and have their Image hidden.
                if (track is AudioAnimationTrack) {
                    newParent.SetHeight(ySizeAudio, CoordinateSystem.parentLocal, false);
                    newParent.GetComponent<Image>().enabled = false;
                }

                newParent.anchoredPosition = new Vector2(0, tracksView.GetTrackLocalYOffset(track));
            }

            foreach (var newMarker in tracksToMarkers[track]) {
                GameObject newMarkerView = Instantiate(animationMarkerViewTemplate.gameObject, spawnedTrackParents[track].transform);
                newMarkerView.SetActive(true);
                AnimationMarkerView view = newMarkerView.GetComponent<AnimationMarkerView>();
                view.Configure(newMarker);
                spawnedMarkers.Add(view);
                (view.transform as RectTransform).anchoredPosition = new Vector2(timeStampView.GetRectTransformPositionFromFrame(newMarker.frame), 0);
            }

        }
    }

    private void UpdateTrackMarkerPositions(BotAnimationTrack track) {
        foreach (AnimationMarkerView view in spawnedMarkers) {
            if (view.marker.parentTrack == track) {
                float xForFrame = timeStampView.GetRectTransformPositionFromFrame(view.marker.frame);
                (view.transform as RectTransform).anchoredPosition = new Vector2(xForFrame, 0);
                // Sibling order follows the marker's index in its track's list, so views are drawn
                // in that list's order.
                view.transform.SetSiblingIndex(view.marker.parentTrack.markers.IndexOf(view.marker));
            }
        }
    }

    private void UpdateAllMarkerPositions() {
        foreach (AnimationMarkerView view in spawnedMarkers) {
            float xForFrame = timeStampView.GetRectTransformPositionFromFrame(view.marker.frame);
            (view.transform as RectTransform).anchoredPosition = new Vector2(xForFrame, 0);
            // Here sibling order follows the selected clip's marker list, unlike the per-track
            // index used in UpdateTrackMarkerPositions.
            view.transform.SetSiblingIndex(AnimationManager.Instance.selectedAnimationClip.markers.IndexOf(view.marker));
        }
    }

    /// <summary>
    /// Returns null when the marker has no spawned view. Callers use this both to skip duplicates
    /// and to find views to destroy.
    /// </summary>
    private AnimationMarkerView GetViewForMarker(AnimationMarker marker) {
        foreach (AnimationMarkerView view in spawnedMarkers) {
            if (view.marker == marker) {
                return view;
            }
        }

        return null;
    }

    private void UpdateAllParentPositions() {
        foreach (BotAnimationTrack track in spawnedTrackParents.Keys) {
            spawnedTrackParents[track].anchoredPosition = new Vector2(0, tracksView.GetTrackLocalYOffset(track));
        }
    }
}
