/*
 * Draws the selected animation's graphable tracks as curves of movement over time, with drag
 * handles for the in and out tangents of selected movement keyframes. Each drawn track owns one
 * GraphTrackLinesView in graphLines, and each selected MovementKeyframe owns one GraphHandleView
 * in handleViews; events, solo changes, selection changes and undo steps create, redraw or destroy
 * these entries. Vertical placement rests on yMinMaxPosition, the local heights of the yMin and
 * yMax markers inside yContainter, which stand for movement 0 and 1. That value must be refreshed
 * after any layout change and before lines, keyframes or handles are placed. A tangent drag runs
 * through HandleHandleDragBegun, HandleHandleDragged and HandleHandleDragEnded in that order,
 * sharing the dragged keyframe and one undo command state.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class AnimationKeyframesView_Graph : AnimationKeyframesView
{
    /// <summary>
    /// Upper bound for the flexible height given to each y-axis spacer. Because Mathf.Lerp clamps
    /// its factor, a normalized scale above 1 still yields at most 0.65.
    /// </summary>
    private const float MAX_EXPANDED_PERCENT = 0.65f;

    /// <summary>
    /// Lowest handle value the graph is expected to show at full vertical scale.
    /// ScaleYToShowAllHandles divides a negative handle value by this, so a value of -1.5 needs
    /// scale 1.
    /// </summary>
    private const float MIN_VISIBLE_MOVEMENT = -1.5f;
    /// <summary>
    /// Highest handle value expected at full vertical scale. ScaleYToShowAllHandles measures the
    /// overshoot above 1 against the 1.5 span above 1, so 2.5 needs scale 1.
    /// </summary>
    private const float MAX_VISIBLE_MOVEMENT = 2.5f;


    /// <summary>
    /// Marker whose position, converted into yContainter space, is the height of movement 0.
    /// </summary>
    [SerializeField] private Transform yMin;
    /// <summary>
    /// Marker whose position, converted into yContainter space, is the height of movement 1.
    /// </summary>
    [SerializeField] private Transform yMax;
    /// <summary>
    /// Rect in which yMinMaxPosition and keyframe positions are expressed.
    /// </summary>
    [SerializeField] RectTransform yContainter;
    /// <summary>
    /// Template handed to each GraphTrackLinesView for drawing a track's curve.
    /// </summary>
    [SerializeField] private UILineRenderer lineTemplate;
    /// <summary>
    /// This template and handleTemplate are hidden in Configure and passed to every
    /// GraphHandleView.
    /// </summary>
    [SerializeField] private UILineRenderer handleLineRendererTemplate;
    [SerializeField] private KeyframeHandle handleTemplate;

    /// <summary>
    /// The two spacers get the same flexible height in UpdateYScaleView, so the axis grows or
    /// shrinks evenly at top and bottom.
    /// </summary>
    [SerializeField] private LayoutElement yAxisTopSpacer;
    [SerializeField] private LayoutElement yAxisBottomSpacer;
    [SerializeField] private RectTransform yAxisRectTransform;
    /// <summary>
    /// Shaded band spanning the 0 to 1 range. It is shown only while the vertical scale is above
    /// zero.
    /// </summary>
    [SerializeField] CanvasGroup graphRangeHint;
    /// <summary>
    /// Kept in step with the scale chosen by ScaleYToShowAllHandles.
    /// </summary>
    [SerializeField] Slider yAxisScaleSlider;
    /// <summary>
    /// Shown whenever GetTracksToDraw returns an empty list.
    /// </summary>
    [SerializeField] GameObject noTracksWarning;

    /// <summary>
    /// Stores the local y of movement 0 in x and the local y of movement 1 in y. It is read by
    /// GetKeyframePosition, GetMovementFromYPositionInRect, the range hint and tangent drags, so it
    /// must be current before any of them run.
    /// </summary>
    public Vector2 yMinMaxPosition;

    /// <summary>
    /// Owns at most one line view per track. An entry is destroyed before its key is removed, so no
    /// line object outlives its entry.
    /// </summary>
    private Dictionary<BotAnimationTrack, GraphTrackLinesView> graphLines = new Dictionary<BotAnimationTrack, GraphTrackLinesView>();
    /// <summary>
    /// Only selected MovementKeyframes on drawn tracks get an entry here. Updates elsewhere first
    /// check ContainsKey, so keyframes without handles are skipped.
    /// </summary>
    private Dictionary<BotKeyframe, GraphHandleView> handleViews = new Dictionary<BotKeyframe, GraphHandleView>();

    /// <summary>
    /// This field, handleDraggedInTangent and handleDragCommandState are set by
    /// HandleHandleDragBegun and cleared by HandleHandleDragEnded. They are meaningful only between
    /// those two calls.
    /// </summary>
    private BotKeyframe handleDraggedKeyframe;
    private bool handleDraggedInTangent;
    private MovementKeyframeEditedCommandState handleDragCommandState;

    /// <summary>
    /// Normalized vertical zoom. It starts at 0, which leaves the spacers collapsed and the range
    /// hint hidden.
    /// </summary>
    private float targetNormalizedYScale;

    /// <summary>
    /// Hides both handle templates once, after base setup, so only the copies made by
    /// GraphHandleView appear.
    /// </summary>
    public override void Configure()
    {
        base.Configure();
        handleLineRendererTemplate.gameObject.SetActive(false);
        handleTemplate.gameObject.SetActive(false);
    }


    /// <summary>
    /// Handles each event after the base class has handled it. Keyframe edits redraw only the
    /// affected tracks' lines and handles, while zoom, paste and resize events rebuild everything.
    /// </summary>
    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        if (baseEvent is UIEvent_AnimationKeyframesChanged)
        {
            UIEvent_AnimationKeyframesChanged realEvent = baseEvent as UIEvent_AnimationKeyframesChanged;
            // Only the event's own track is redrawn. Handles are refreshed only for listed
            // movement keyframes that currently have one.
            RedrawTrackLines(new List<BotAnimationTrack>() { realEvent.animationTrack });

            foreach (var keyframe in realEvent.keyframes)
            {
                if(keyframe is MovementKeyframe && handleViews.ContainsKey(keyframe))
                {
                    handleViews[keyframe].Update();
                }
            }
        }
        else if (baseEvent is UIEvent_AnimationKeyframesAddedToTrack)
        {
            UIEvent_AnimationKeyframesAddedToTrack realEvent = baseEvent as UIEvent_AnimationKeyframesAddedToTrack;
            RedrawTrackLines(new List<BotAnimationTrack>() { realEvent.animationTrack });
        }
        else if (baseEvent is UIEvent_AnimationKeyframesRemovedFromTrack)
        {
            UIEvent_AnimationKeyframesRemovedFromTrack realEvent = baseEvent as UIEvent_AnimationKeyframesRemovedFromTrack;
            RedrawTrackLines(new List<BotAnimationTrack>() { realEvent.animationTrack });
        }
        //graph ranges changing, so redraw everything
        else if (baseEvent is UIEvent_KeyframesPasted)
        {
            UpdateEverything();
        }
        //adjusting the zoom level, so redraw all points at new timeframe
        else if (baseEvent is UIEvent_AnimationTimeFrameZoomChanged)
        {
            UpdateEverything();
        }
        else if (baseEvent is UIEvent_TabContentSizeChange || baseEvent is UIEvent_TabContentSizeChangeTweened)
        {
            // The scale view and min/max heights are refreshed even while hidden, but a full
            // redraw happens only when active. HandleSetActive catches up on the rest later.
            UpdateYScaleView();
            UpdateYMinMaxPositon();
            if (active)
            {
                UpdateEverything();
            }
        }
        else if (baseEvent is UIEvent_KeyframesHandleTypeChanged)
        {
            UIEvent_KeyframesHandleTypeChanged realEvent = baseEvent as UIEvent_KeyframesHandleTypeChanged;
            foreach (var keyframe in realEvent.keyframes)
            {
                if (keyframe is MovementKeyframe && handleViews.ContainsKey(keyframe))
                {
                    handleViews[keyframe].Update();
                }
            }
        }
        else if (baseEvent is UIEvent_UndoStackChanged)
        {
            UIEvent_UndoStackChanged realEvent = baseEvent as UIEvent_UndoStackChanged;
            // Register steps are skipped. During a handle drag, each step has already redrawn
            // through UIEvent_AnimationKeyframesChanged, so only other stack changes need a redraw
            // from the stored command state.
            if (StudioUndo.CommandStateIsOrContainsType<KeyframeEditedCommandState>(realEvent.commandState) && realEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
            {
                List<BotAnimationTrack> tracksToBeRedrawn = new List<BotAnimationTrack>();
                List<KeyframeEditedCommandState> keyframeEvents = StudioUndo.GetCommandStates<KeyframeEditedCommandState>(realEvent.commandState);
                foreach (var keyframeEvent in keyframeEvents)
                {
                    // A track is collected once, however many of its keyframes were edited. For
                    // example, three edits on one track give one RedrawTrackLines entry.
                    BotAnimationTrack track = keyframeEvent.GetKeyframe().animationTrack;
                    if (!tracksToBeRedrawn.Contains(track))
                    {
                        tracksToBeRedrawn.Add(track);
                    }
                    if (keyframeEvent.GetKeyframe() is MovementKeyframe && handleViews.ContainsKey(keyframeEvent.GetKeyframe()))
                    {
                        handleViews[keyframeEvent.GetKeyframe()].Update();
                    }
                }
                RedrawTrackLines(tracksToBeRedrawn);
            }
            // Adding or removing tracks changes line colors and may empty or fill the set of
            // drawable tracks. For that reason the warning is re-evaluated here.
            if (StudioUndo.CommandStateIsOrContainsType<AnimationTracksRemovedCommandState>(realEvent.commandState))
            {
                UpdateTrackLineColors();
                noTracksWarning.SetActive(GetTracksToDraw().Count == 0);
            }
            if (StudioUndo.CommandStateIsOrContainsType<AnimationTrackAddedCommandState>(realEvent.commandState))
            {
                UpdateTrackLineColors();
                noTracksWarning.SetActive(GetTracksToDraw().Count == 0);
            }
            if (StudioUndo.CommandStateIsOrContainsType<AnimationTracksIndexesChangedCommandState>(realEvent.commandState))
            {
                UpdateTrackLineColors();
            }
            // Undoing or redoing keyframe removal or addition redraws every track named in each
            // command's tracksToKeyframes keys. It then refreshes all handles, since the keyframe
            // set itself changed.
            if (StudioUndo.CommandStateIsOrContainsType<KeyframesRemovedCommandState>(realEvent.commandState) && realEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
            {
                List<BotAnimationTrack> tracksToBeRedrawn = new List<BotAnimationTrack>();
                List<KeyframesRemovedCommandState> keyframeEvents = StudioUndo.GetCommandStates<KeyframesRemovedCommandState>(realEvent.commandState);
                foreach (var keyframeEvent in keyframeEvents)
                {
                    foreach (var track in keyframeEvent.tracksToKeyframes.Keys)
                    {
                        if (!tracksToBeRedrawn.Contains(track))
                        {
                            tracksToBeRedrawn.Add(track);
                        }
                    }
                }
                RedrawTrackLines(tracksToBeRedrawn);
                UpdateAllHandles();
            }
            if (StudioUndo.CommandStateIsOrContainsType<KeyframesAddedCommandState>(realEvent.commandState) && realEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
            {
                List<BotAnimationTrack> tracksToBeRedrawn = new List<BotAnimationTrack>();
                List<KeyframesAddedCommandState> keyframeEvents = StudioUndo.GetCommandStates<KeyframesAddedCommandState>(realEvent.commandState);
                foreach (var keyframeEvent in keyframeEvents)
                {
                    foreach (var track in keyframeEvent.tracksToKeyframes.Keys)
                    {
                        if (!tracksToBeRedrawn.Contains(track))
                        {
                            tracksToBeRedrawn.Add(track);
                        }
                    }
                }
                RedrawTrackLines(tracksToBeRedrawn);
                UpdateAllHandles();
            }
        }
    }

    /// <summary>
    /// Tears down every line and handle view after the base reset, and leaves both dictionaries
    /// empty.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        // Keys are copied first because RemoveTrackLines removes entries from graphLines. Removing
        // entries while enumerating the dictionary directly would throw.
        List<BotAnimationTrack> currentLineTracks = new List<BotAnimationTrack>();
        foreach (var track in graphLines.Keys)
        {
            currentLineTracks.Add(track);
        }
        RemoveTrackLines(currentLineTracks);
        graphLines = new Dictionary<BotAnimationTrack, GraphTrackLinesView>();

        // Handles are removed track by track. The distinct tracks are gathered from the handled
        // keyframes, and their keyframes are then destroyed through RemoveHandles.
        List<BotAnimationTrack> currentHandleTracks = new List<BotAnimationTrack>();
        foreach (var keyframe in handleViews.Keys)
        {
            if (!currentHandleTracks.Contains(keyframe.animationTrack))
            {
                currentHandleTracks.Add(keyframe.animationTrack);
            }
        }
        RemoveHandles(currentHandleTracks);
        handleViews = new Dictionary<BotKeyframe, GraphHandleView>();
    }

    //updates the current view, called when the you switch selected animation
    public override void DrawSelectedAnimation()
    {
        // Treats every currently drawable track as newly added and nothing as removed, so lines
        // are created for the whole selection. Lines that already exist are skipped.
        HandleDrawnTracksChanged(GetTracksToDraw(), new List<BotAnimationTrack>());
    }

    //update the track lines and handles when a track is added or removed
    public override void HandleTrackAdded(BotAnimationTrack track)
    {
        base.HandleTrackAdded(track);
        // Tracks that are not graphable get no line view.
        if (track.IsGraphable())
        {
            List<BotAnimationTrack> tracks = new List<BotAnimationTrack>();
            tracks.Add(track);
            CreateTrackLines(tracks);
        }
    }

    public override void HandleTracksRemoved(List<BotAnimationTrack> tracks)
    {
        // Non-graphable tracks are filtered out. Only graphable ones can own entries in
        // graphLines.
        base.HandleTracksRemoved(tracks);
        List<BotAnimationTrack> tracksToRemove = new List<BotAnimationTrack>();
        foreach (var track in tracks)
        {
            if (track.IsGraphable())
            {
                tracksToRemove.Add(track);
            }
        }
        RemoveTrackLines(tracksToRemove);
    }

    public override void HandleTracksIndexesChanged()
    {
        base.HandleTracksIndexesChanged();
        UpdateTrackLineColors();
    }

    // during set to active, the graph may have been changed when hidden, so have to update size and positions then
    public override void HandleSetActive()
    {
        // Layout is rebuilt and min/max heights re-read before handles are placed, because handle
        // placement depends on yMinMaxPosition. The base call comes last.
        UpdateYScaleView();
        UpdateYMinMaxPositon();
        UpdateAllHandles();
        base.HandleSetActive();
    }

    public override void UpdateEverything()
    {
        // Min/max heights are read first, because track lines and handles are positioned from
        // them.
        UpdateYMinMaxPositon();
        RedrawAllTrackLines();
        UpdateAllHandles();
        base.UpdateEverything();
    }

    //if you click, start by deselecting all but, if no keyframes are selected, defer for base to perform default behaviour
    public override void HandleViewportClick()
    {
        // A click with keyframes selected only clears that selection. The base behaviour runs only
        // when nothing is selected.
        if(StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection.Count == 0)
        {
            base.HandleViewportClick();
        }
        else
        {
            StudioSelectionManager.Instance.KeyframeSelectionSet.ClearSelection();
        }
    }

    //keyframes are only drawn for selected tracks that support the view
    protected override void CreateKeyframeViews(BotAnimationTrack animationTrack, List<BotKeyframe> keyframes)
    {
        // Keyframe views are created only for tracks that GetTracksToDraw returns. Tracks that are
        // not soloed or not graphable therefore get no keyframe views.
        if(GetTracksToDraw().Contains(animationTrack))
        {
            base.CreateKeyframeViews(animationTrack, keyframes);
        }
    }

    // update the vertical position of the min/max values
    private void UpdateYMinMaxPositon()
    {
        // Each marker's world position goes to screen space with a null camera, then back into
        // yContainter's local space. Only the resulting y values are kept.
        Vector2 minLocalPositon;
        Vector3 minScreenPosition = RectTransformUtility.WorldToScreenPoint(null, yMin.position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(yContainter, minScreenPosition, null, out minLocalPositon);

        Vector2 maxLocalPositon;
        Vector3 maxScreenPosition = RectTransformUtility.WorldToScreenPoint(null, yMax.position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(yContainter, maxScreenPosition, null, out maxLocalPositon);

        yMinMaxPosition = new Vector2(minLocalPositon.y, maxLocalPositon.y);
    }

    /// <summary>
    /// Repositions existing keyframe views and skips keyframes that have no view, such as those on
    /// tracks that are not drawn.
    /// </summary>
    protected override void UpdateKeyframePositions(Dictionary<BotAnimationTrack, List<BotKeyframe>> keyframes)
    {
        foreach (BotAnimationTrack track in keyframes.Keys)
        {
            foreach (BotKeyframe keyframe in keyframes[track])
            {
                if (keyframeViews.ContainsKey(keyframe))
                {
                    ((keyframeViews[keyframe].transform) as RectTransform).anchoredPosition = GetKeyframePosition(keyframe);
                }
            }
        }
    }

    //uses the MovementKeyframe's Movement value and the min/max position to calculate where the movement lays within the graph
    public virtual Vector2 GetKeyframePosition(BotKeyframe keyframe)
    {
        // X comes from the frame's position on the timestamp view plus a fixed offset of 55. The
        // keyframe must be a MovementKeyframe, or the cast yields null and reading Movement
        // throws. Y is the movement value interpolated between the two marker heights. For
        // example, with min -100 and max 100, a movement of 0.25 maps to -50. Mathf.Lerp clamps,
        // so values outside 0 to 1 pin to a marker.
        float xPosition = timeStampView.GetRectTransformPositionFromFrame(keyframe.Frame) + 55f;
        float yPosition = Mathf.Lerp(yMinMaxPosition.x, yMinMaxPosition.y, (keyframe as MovementKeyframe).Movement);
        return new Vector2(xPosition, yPosition);
    }

    public float GetMovementFromYPositionInRect(float yPositionInRect)
    {
        // Inverse of the y mapping in GetKeyframePosition. With min -100 and max 100, a y of 0
        // gives 0.5. Mathf.InverseLerp clamps, so heights outside the markers return 0 or 1.
        return Mathf.InverseLerp(yMinMaxPosition.x, yMinMaxPosition.y, yPositionInRect);
    }

    //uses current normalized scale to determine vertical scale of graph and turn the hint graph on or off
    private void UpdateYScaleView()
    {
        // Maps the normalized scale onto spacer flexible height. For example, a scale of 0.5 gives
        // 0.325 on each spacer, and scale 0 collapses both.
        float height = Mathf.Lerp(0, MAX_EXPANDED_PERCENT, targetNormalizedYScale);

        yAxisTopSpacer.flexibleHeight = height;
        yAxisBottomSpacer.flexibleHeight = height;

        // Forces the layout to rebuild now so the markers move before their heights are read.
        // Otherwise the values from the previous layout would be used.
        LayoutRebuilder.ForceRebuildLayoutImmediate(yAxisRectTransform);
        UpdateYMinMaxPositon();

        // The hint uses the min/max positions read after this rebuild.
        if(height > 0)
        {
            // The hint starts at the movement-0 height and spans up to the movement-1 height,
            // marking the 0 to 1 band within the enlarged axis.
            graphRangeHint.alpha = 1;
            (graphRangeHint.transform as RectTransform).anchoredPosition = new Vector2(0, yMinMaxPosition.x);
            (graphRangeHint.transform as RectTransform).SetHeight(yMinMaxPosition.y - yMinMaxPosition.x);
        }
        else
        {
            graphRangeHint.alpha = 0;
        }
    }

    /// <summary>
    /// Entry point for setting the vertical zoom, used by ScaleYToShowAllHandles. It stores the
    /// value, re-lays out the axis and then redraws everything at the new heights.
    /// </summary>
    public void UpdateTargetYNormalizedScale(float scale)
    {
        targetNormalizedYScale = scale;
        UpdateYScaleView();
        UpdateYMinMaxPositon();
        UpdateEverything();
    }

    //scale the graph vertically so that all visible handles fit in the view
    public void ScaleYToShowAllHandles()
    {
        // The range starts at 0 to 1, so tangent values inside that band never enlarge the scale.
        float lowestValue = 0f;
        float highestValue = 1f;
        foreach (var keyframe in handleViews.Keys)
        {
            GraphHandleView handleView = handleViews[keyframe];
            // A handle's height is the keyframe's movement plus the tangent's Y offset. It is
            // counted as 0 when that side is linear or has no neighbouring keyframe, since such a
            // handle adds nothing beyond the 0 to 1 range.
            float handleInHeight = handleView.keyframe.Movement + handleView.keyframe.InTangent.Y;
            if(handleView.keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearIn || handleView.keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearBoth)
            {
                handleInHeight = 0;
            }
            if(handleView.keyframe.animationTrack.GetKeyframeBeforeKeyframe(handleView.keyframe) == null)
            {
                handleInHeight = 0;
            }

            float handleOutHeight = handleView.keyframe.Movement + handleView.keyframe.OutTangent.Y;
            if (handleView.keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearOut || handleView.keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearBoth)
            {
                handleOutHeight = 0;
            }
            if (handleView.keyframe.animationTrack.GetKeyframeAfterKeyframe(handleView.keyframe) == null)
            {
                handleOutHeight = 0;
            }

            if (handleInHeight > highestValue)
            {
                highestValue = handleInHeight;
            }
            if (handleOutHeight > highestValue)
            {
                highestValue = handleOutHeight;
            }
            if(handleInHeight < lowestValue)
            {
                lowestValue = handleInHeight;
            }
            if (handleOutHeight < lowestValue)
            {
                lowestValue = handleOutHeight;
            }
        }
        // The scale needed for each overflow is taken, and the larger one wins. For example, a
        // highest value of 1.75 needs (1.75 - 1) / 1.5 = 0.5, and a lowest value of -0.9 needs
        // -0.9 / -1.5 = 0.6, so the result is 0.6. With no overflow, the result stays 0.
        float result = 0f;
        if (highestValue > 1f)
        {
            float requiredHeightNormalized = (highestValue - 1f) / (MAX_VISIBLE_MOVEMENT - 1f);
            if (requiredHeightNormalized > result)
            {
                result = requiredHeightNormalized;
            }
        }
        if (lowestValue < 0f)
        {
            float requiredHeightNormalized = lowestValue / MIN_VISIBLE_MOVEMENT;
            if (requiredHeightNormalized > result)
            {
                result = requiredHeightNormalized;
            }
        }
        // Applies the zoom first, then moves the slider to match the chosen scale.
        UpdateTargetYNormalizedScale(result);
        yAxisScaleSlider.value = result;
    }

    //since more than 1 track can be visible with multiple dragger drawn, handle Selection events accordingly
    protected override void HandleKeyframeSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        // After the base handling, handles for deselected movement keyframes are destroyed.
        // Handles are created only for newly selected movement keyframes whose track is currently
        // drawn.
        base.HandleKeyframeSelectionChanged(selectedItems, newlySelected, unselected);

        List<BotKeyframe> movementKeyframesToRemove = new List<BotKeyframe>();
        foreach (var unselectedItem in unselected)
        {
            if (unselectedItem is MovementKeyframe)
            {
                movementKeyframesToRemove.Add(unselectedItem as BotKeyframe);
            }
        }
        RemoveHandles(movementKeyframesToRemove);

        List<BotKeyframe> movementKeyframesToAdd = new List<BotKeyframe>();
        foreach (var newlySelectedItem in newlySelected)
        {
            if (newlySelectedItem is MovementKeyframe && GetTracksToDraw().Contains((newlySelectedItem as MovementKeyframe).animationTrack))
            {
                movementKeyframesToAdd.Add(newlySelectedItem as BotKeyframe);
            }
        }
        AddHandles(movementKeyframesToAdd);
    }

    //remove all the draggers of the given keyframes
    private void RemoveHandles(List<BotKeyframe> keyframes)
    {
        // Keyframes without a handle are ignored, so passing the same keyframe twice, or a
        // non-movement keyframe, does nothing.
        foreach (var keyframe in keyframes)
        {
            if (handleViews.ContainsKey(keyframe))
            {
                handleViews[keyframe].Destroy();
                handleViews.Remove(keyframe);
            }
        }
    }

    //remove the draggers for all the keyframes of the given tracks
    private void RemoveHandles(List<BotAnimationTrack> tracks)
    {
        // Gathers all keyframes of the graphable tracks. RemoveHandles then skips any keyframe
        // that has no handle.
        List<BotKeyframe> keyframesToRemove = new List<BotKeyframe>();
        foreach (var track in tracks)
        {
            if (track.IsGraphable())
            {
                keyframesToRemove.AddRange(track.keyframes);
            }
        }
        RemoveHandles(keyframesToRemove);
    }

    //add draggers for the given keyframes
    private void AddHandles(List<BotKeyframe> keyframes)
    {
        // Only MovementKeyframes without a handle get one. Each new handle is positioned through
        // Update before it is stored.
        foreach (var keyframe in keyframes)
        {
            if (keyframe is MovementKeyframe)
            {
                if (!handleViews.ContainsKey(keyframe))
                {
                    GraphHandleView handleView = new GraphHandleView(keyframe as MovementKeyframe, this, timeStampView, handleLineRendererTemplate, handleTemplate);
                    handleView.Update();
                    handleViews.Add(keyframe, handleView);
                }
            }
        }
    }

    //add draggers for all the keyframes of the given tracks
    private void AddHandles(List<BotAnimationTrack> tracks)
    {
        // Gathers every keyframe of the graphable tracks. The keyframe overload drops non-movement
        // keyframes and keyframes that are already handled.
        List<BotKeyframe> keyframesToAdd = new List<BotKeyframe>();
        foreach (var track in tracks)
        {
            if (track.IsGraphable())
            {
                keyframesToAdd.AddRange(track.keyframes);
            }
        }
        AddHandles(keyframesToAdd);
    }

    //update the position/enabled state of all draggers
    private void UpdateAllHandles()
    {
        // Walks the selected clip's graphable tracks and updates only keyframes that have a
        // handle. Handles for keyframes no longer in those tracks are left untouched.
        foreach (var track in AnimationManager.Instance.selectedAnimationClip.animationTracks)
        {
            if (track.IsGraphable())
            {
                foreach (var keyframe in track.keyframes)
                {
                    if (handleViews.ContainsKey(keyframe))
                    {
                        handleViews[keyframe].Update();
                    }
                }
            }
        }
    }

    // during handle click, create a state for undo and record what keyframe we're manipulating
    public void HandleHandleDragBegun(BotKeyframe keyframe, bool inTangent, Vector2 mousePositionInContainer)
    {
        // Must run before HandleHandleDragged, which reads these fields. The command state is
        // built from the keyframe before any tangent change, so it holds the pre-drag values.
        handleDraggedKeyframe = keyframe;
        handleDraggedInTangent = inTangent;

        handleDragCommandState = new MovementKeyframeEditedCommandState(keyframe as MovementKeyframe);
    }

    // when dragged, convert the current drag position into tangent time and value relative to the keyframe
    public void HandleHandleDragged(Vector2 mousePositionInContainer)
    {
        // Mouse x becomes playtime, and mouse y becomes a movement value. 1 / (max - min) is the
        // movement per local unit, multiplied by the height above the movement-0 marker. With min
        // 0 and max 200, a y of 250 gives 1.25.
        float currentPlaytime = timeStampView.GetPlaytimeFromRectTransformPosition(mousePositionInContainer.x);
        float durationInPlaytime = 1f / (yMinMaxPosition.y - yMinMaxPosition.x);
        float normalizedYFromBottom = mousePositionInContainer.y - yMinMaxPosition.x;
        float normalizedPlaytime = durationInPlaytime * normalizedYFromBottom;

        // The tangent is stored relative to the keyframe: time offset from the keyframe's time
        // (frame divided by clip FPS) and movement offset from its value. For example, frame 30 at
        // 30 FPS sits at 1 s, so a mouse at 0.8 s gives -0.2.
        float tangentPlaytime = currentPlaytime - ((float)handleDraggedKeyframe.Frame / handleDraggedKeyframe.animationTrack.parentClip.FPS);
        float tangentMovement = normalizedPlaytime - (handleDraggedKeyframe as MovementKeyframe).Movement;

        // The in tangent may not point later than its keyframe, and the out tangent may not point
        // earlier. The offending time is set to 0, while the movement offset is kept.
        if (handleDraggedInTangent)
        {
            if(tangentPlaytime > 0)
            {
                tangentPlaytime = 0f;
            }
            (handleDraggedKeyframe as MovementKeyframe).InTangent = new BotTangoSerial.Point(tangentPlaytime, tangentMovement);
            (handleDraggedKeyframe as MovementKeyframe).UpdateTangents(true);
        }
        else
        {
            if (tangentPlaytime < 0)
            {
                tangentPlaytime = 0f;
            }
            (handleDraggedKeyframe as MovementKeyframe).OutTangent = new BotTangoSerial.Point(tangentPlaytime, tangentMovement);
            (handleDraggedKeyframe as MovementKeyframe).UpdateTangents(false);
        }
        // The event sends this view back through HandleEvent, which redraws the track's lines and
        // this handle. The player is then jogged to the current playtime.
        EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(handleDraggedKeyframe));

        AnimationManager.Instance.animationPlayer.JogToCurrentPlaytime(true, false, null);
    }

    //on handle drag, complete the undo state
    public void HandleHandleDragEnded()
    {
        // Recapture records the post-drag values before registration, so the stored state spans
        // the whole drag as one undo step. All drag state is then cleared, and a new drag needs
        // HandleHandleDragBegun again.
        handleDragCommandState.Recapture();
        StudioUndo.Instance.RegisterCommandState(handleDragCommandState);

        handleDragCommandState = null;
        handleDraggedKeyframe = null;
        handleDraggedInTangent = false;
    }

    //what tracks to draw depends on the graphType
    protected override List<BotAnimationTrack> GetTracksToDraw()
    {
        // Soloed dimensional tracks are replaced by their graphable sub-tracks, and the
        // dimensional track itself is not drawn. Other soloed tracks are kept only if graphable.
        List<BotAnimationTrack> soloedTracks = GetSoloedTracks();
        List<BotAnimationTrack> graphableTracksToDraw = new List<BotAnimationTrack>();

        foreach (var track in soloedTracks)
        {
            if(track is DimensionalAnimationTrack)
            {
                List<BotAnimationTrack> multipleTracks = animationPanel.GetTracksForDimensionalTrack(track as DimensionalAnimationTrack, false);
                foreach (var subTrack in multipleTracks)
                {
                    if (subTrack.IsGraphable())
                    {
                        graphableTracksToDraw.Add(subTrack as BotAnimationTrack);
                    }
                }
                continue;
            }
            if (track.IsGraphable())
            {
                graphableTracksToDraw.Add(track as BotAnimationTrack);
            }
        }
        return graphableTracksToDraw;
    }

    protected override void HandleSoloChanged(List<BotAnimationTrack> addedTracks, List<BotAnimationTrack> removedTracks, List<BotAnimationTrack> soloedTracks)
    {
        // Expands dimensional tracks into their sub-tracks without filtering.
        // HandleDrawnTracksChanged then applies the graphable check.
        List<BotAnimationTrack> addedTrackList = new List<BotAnimationTrack>();
        List<BotAnimationTrack> removedTrackList = new List<BotAnimationTrack>();


        foreach (var track in addedTracks)
        {
            if (track is DimensionalAnimationTrack)
            {
                addedTrackList.AddRange(animationPanel.GetTracksForDimensionalTrack(track as DimensionalAnimationTrack, false));
            }
            else
            {
                addedTrackList.Add(track);
            }

        }
        foreach (var track in removedTracks)
        {
            if (track is DimensionalAnimationTrack)
            {
                removedTrackList.AddRange(animationPanel.GetTracksForDimensionalTrack(track as DimensionalAnimationTrack, false));
            }
            else
            {
                removedTrackList.Add(track);
            }
        }

        HandleDrawnTracksChanged(addedTrackList, removedTrackList);
    }


    protected override void HandleDrawnTracksChanged(List<BotAnimationTrack> addedTracks, List<BotAnimationTrack> removedTracks)
    {
        // After the base class runs, graphable tracks are expanded and filtered. Lines and handles
        // of removed tracks are torn down before lines are created for added ones. Handles are not
        // created here, because they follow the keyframe selection.
        base.HandleDrawnTracksChanged(addedTracks, removedTracks);
        List<BotAnimationTrack> addedTrackList = new List<BotAnimationTrack>();
        List<BotAnimationTrack> removedTrackList = new List<BotAnimationTrack>();

        foreach (var track in addedTracks)
        {
            if (track.IsGraphable())
            {
                if (track is DimensionalAnimationTrack)
                {
                    addedTrackList.AddRange(animationPanel.GetTracksForDimensionalTrack(track as DimensionalAnimationTrack, false));
                }
                else
                {
                    addedTrackList.Add(track);
                }
            }           
        }
        foreach (var track in removedTracks)
        {
            if (track.IsGraphable())
            {
                if (track is DimensionalAnimationTrack)
                {
                    removedTrackList.AddRange(animationPanel.GetTracksForDimensionalTrack(track as DimensionalAnimationTrack, false));
                }
                else
                {
                    removedTrackList.Add(track);
                }
            }
        }

        RemoveTrackLines(removedTrackList);
        RemoveHandles(removedTrackList);

        CreateTrackLines(addedTrackList);

        noTracksWarning.SetActive(GetTracksToDraw().Count == 0);
    }




    #region Track Lines

    /// <summary>
    /// Destroys each track's line view before dropping its entry. Tracks without lines are ignored.
    /// </summary>
    private void RemoveTrackLines(List<BotAnimationTrack> tracks)
    {
        foreach (var track in tracks)
        {
            if (graphLines.ContainsKey(track))
            {
                graphLines[track].Destroy();
                graphLines.Remove(track);
            }
        }
    }

    /// <summary>
    /// A track that already has lines is skipped, so repeated adds do not draw duplicates. New
    /// views are drawn immediately with the shared colors.
    /// </summary>
    private void CreateTrackLines(List<BotAnimationTrack> tracks)
    {
        foreach(var track in tracks)
        {
            if (!graphLines.ContainsKey(track))
            {
                GraphTrackLinesView linesView = new GraphTrackLinesView(this, timeStampView, track, lineTemplate, colors);
                linesView.Draw();
                graphLines.Add(track, linesView);
            }
        }
    }

    /// <summary>
    /// Only tracks that already own lines are redrawn. Unknown tracks in the list are ignored.
    /// </summary>
    private void RedrawTrackLines(List<BotAnimationTrack> tracks)
    {
        foreach (var track in tracks)
        {
            if (graphLines.ContainsKey(track))
            {
                graphLines[track].Draw();
            }
        }
    }

    /// <summary>
    /// Redraws every track that currently has lines, from a copy of the keys.
    /// </summary>
    private void RedrawAllTrackLines()
    {
        List<BotAnimationTrack> tracks = new List<BotAnimationTrack>();
        foreach (var track in graphLines.Keys)
        {
            tracks.Add(track);
        }
        RedrawTrackLines(tracks);
    }

    /// <summary>
    /// Recolors every existing line view. It is called after tracks are added, removed or
    /// reordered.
    /// </summary>
    private void UpdateTrackLineColors()
    {
        foreach (var track in graphLines.Keys)
        {
            graphLines[track].UpdateColors();
        }
    }

    #endregion
}
