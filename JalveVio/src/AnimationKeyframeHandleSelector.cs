/*
 * Keeps a row of handle-type toggles in step with the movement keyframes currently selected in the
 * studio, and applies a chosen handle type to all of them. Configure must run first: it subscribes
 * to selection changes and registers for events, and OnDestroy undoes both. Every click path ends
 * in ChangeSelectedKeyframeHandleType, which snapshots tangents and handle types, converts linear
 * tangents back to curves when leaving a linear type, notifies the affected tracks, refreshes the
 * toggles and records an undo command state. Undo and redo of that command come back through
 * HandleEvent, and a linear sub-menu is opened by one click handler and closed by a choice or by a
 * click outside it.
 */
using DG.Tweening;
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class AnimationKeyframeHandleSelector : MonoBehaviour, IEventResponder
{
    /// <summary>
    /// Highlight rect that slides under whichever toggle matches the shared handle type; it is
    /// faded out through selectionCanvasGroup when no single type applies.
    /// </summary>
    [SerializeField]
    private RectTransform selection;
    [SerializeField]
    private CanvasGroup selectionCanvasGroup;
    [SerializeField]
    private JalveVioToggle autoSmoothToggle;
    [SerializeField]
    private JalveVioToggle freeSmoothToggle;
    [SerializeField]
    private JalveVioToggle brokenToggle;
    [SerializeField]
    private JalveVioToggle linearToggle;
    /// <summary>
    /// Sub-menu offering LinearIn, LinearOut and LinearBoth; it is shown by HandleLinearClick and
    /// hidden by HandleLinearTypeClick or by an outside click in Update.
    /// </summary>
    [SerializeField]
    private GameObject linearTypeSelection;
    /// <summary>
    /// linearTypeShown records whether the sub-menu is open, and linearTypeMouseIn is set by the
    /// pointer enter and exit handlers so Update can tell a click inside the menu from one outside
    /// it.
    /// </summary>
    private bool linearTypeShown;
    private bool linearTypeMouseIn;

    /// <summary>
    /// Subscribes, syncs the toggles to the selection that already exists and starts with the
    /// sub-menu hidden; a second call would add the selection handler twice.
    /// </summary>
    public void Configure()
    {
        StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged += OnSelectionChanged;
        UpdateSelectionState();
        linearTypeSelection.SetActive(false);
        EventsManager.Instance.RegisterResponder(this, true);
    }

    /// <summary>
    /// Reverses both registrations from Configure, checking each singleton for null first so
    /// teardown does not throw when a manager no longer exists.
    /// </summary>
    public void OnDestroy()
    {
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.KeyframeSelectionSet.onSelectionChanged -= OnSelectionChanged;
        }
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }


    /// <summary>
    /// The three lists are ignored, because the state is recomputed from the whole current
    /// selection every time.
    /// </summary>
    private void OnSelectionChanged(List<ISelectable> selectedItems, List<ISelectable> newlySelected, List<ISelectable> unselected)
    {
        UpdateSelectionState();
    }


    /// <summary>
    /// The first selected keyframe's type becomes the target, and every later keyframe is compared
    /// only against that first type, never against each other.
    /// </summary>
    private void UpdateSelectionState()
    {
        List<MovementKeyframe> keyframes = new List<MovementKeyframe>();
        foreach (ISelectable selected in StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection)
        {
            if (selected is MovementKeyframe)
            {
                keyframes.Add(selected as MovementKeyframe);
            }
        }

        // Mixing rule: if the first type is AutoSmooth, FreeSmooth or Broken, any different type
        // makes the state unknown; if it is linear, other linear types and AutoSmooth are
        // tolerated. So [LinearIn, AutoSmooth] shows the linear toggle, while [AutoSmooth,
        // LinearIn] hides the highlight.
        bool anyUnknownState = false;
        MovementKeyframe.KeyframeHandleType? targetHandleState = null;
        foreach (var keyframe in keyframes)
        {
            if (!targetHandleState.HasValue)
            {
                targetHandleState = keyframe.HandleType;
            }
            else if (keyframe.HandleType != targetHandleState.Value)
            {
                if (targetHandleState == MovementKeyframe.KeyframeHandleType.Broken
                     || targetHandleState == MovementKeyframe.KeyframeHandleType.FreeSmooth
                     || targetHandleState == MovementKeyframe.KeyframeHandleType.AutoSmooth)
                {
                    anyUnknownState = true;
                    break;
                }

                if (targetHandleState == MovementKeyframe.KeyframeHandleType.LinearIn
                    || targetHandleState == MovementKeyframe.KeyframeHandleType.LinearOut
                    || targetHandleState == MovementKeyframe.KeyframeHandleType.LinearBoth)
                {
                    if (keyframe.HandleType == MovementKeyframe.KeyframeHandleType.Broken
                        || keyframe.HandleType == MovementKeyframe.KeyframeHandleType.FreeSmooth)
                    {
                        anyUnknownState = true;
                        break;
                    }
                }

            }
        }



        // With nothing selected or types too mixed, the highlight fades and every toggle clears;
        // otherwise at least one keyframe exists, so targetHandleState has a value in the else
        // branch.
        if (anyUnknownState || keyframes.Count == 0)
        {
            selectionCanvasGroup.DOFade(0, 0.25f);
            autoSmoothToggle.SetState(false, true);
            freeSmoothToggle.SetState(false, true);
            brokenToggle.SetState(false, true);
            linearToggle.SetState(false, true);
        }
        else
        {
            // pos starts at the current position and each case replaces it with the matching
            // toggle's position; all three linear variants share the one linear toggle.
            Vector2 pos = selection.anchoredPosition;
            switch (targetHandleState.Value)
            {
                case MovementKeyframe.KeyframeHandleType.AutoSmooth:
                    autoSmoothToggle.SetState(true, true);
                    freeSmoothToggle.SetState(false, true);
                    brokenToggle.SetState(false, true);
                    linearToggle.SetState(false, true);
                    pos = (autoSmoothToggle.transform as RectTransform).anchoredPosition;
                    break;
                case MovementKeyframe.KeyframeHandleType.FreeSmooth:
                    autoSmoothToggle.SetState(false, true);
                    freeSmoothToggle.SetState(true, true);
                    brokenToggle.SetState(false, true);
                    linearToggle.SetState(false, true);
                    pos = (freeSmoothToggle.transform as RectTransform).anchoredPosition;
                    break;
                case MovementKeyframe.KeyframeHandleType.Broken:
                    autoSmoothToggle.SetState(false, true);
                    freeSmoothToggle.SetState(false, true);
                    brokenToggle.SetState(true, true);
                    linearToggle.SetState(false, true);
                    pos = (brokenToggle.transform as RectTransform).anchoredPosition;
                    break;
                case MovementKeyframe.KeyframeHandleType.LinearIn:
                case MovementKeyframe.KeyframeHandleType.LinearOut:
                case MovementKeyframe.KeyframeHandleType.LinearBoth:
                    autoSmoothToggle.SetState(false, true);
                    freeSmoothToggle.SetState(false, true);
                    brokenToggle.SetState(false, true);
                    linearToggle.SetState(true, true);
                    pos = (linearToggle.transform as RectTransform).anchoredPosition;
                    break;
            }

            // An invisible highlight jumps straight to the target rather than sliding from a stale
            // spot, while a visible one eases there over 0.25 seconds before fading fully in.
            if (Mathf.Approximately(selectionCanvasGroup.alpha, 0))
                selection.anchoredPosition = pos;
            else
                selection.DOAnchorPos(pos, 0.25f).SetEase(Ease.OutQuad);
            selectionCanvasGroup.
                DOFade(1, 0.25f);
        }
    }

    /// <summary>
    /// Start snapshots are taken before any edit, and end tangents only after UpdateTangents, so
    /// the undo command holds both the before and after state of every keyframe.
    /// </summary>
    private void ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType handleType)
    {
        List<MovementKeyframe> keyframes = new List<MovementKeyframe>();
        foreach (ISelectable selected in StudioSelectionManager.Instance.KeyframeSelectionSet.currentSelection)
        {
            if (selected is MovementKeyframe)
            {
                keyframes.Add(selected as MovementKeyframe);
            }
        }

        Dictionary<MovementKeyframe, List<BotTangoSerial.Point>> startCachedTangents = new Dictionary<MovementKeyframe, List<BotTangoSerial.Point>>();
        Dictionary<MovementKeyframe, MovementKeyframe.KeyframeHandleType> startCachedHandleTypes = new Dictionary<MovementKeyframe, MovementKeyframe.KeyframeHandleType>();
        foreach (MovementKeyframe keyframe in keyframes)
        {
            // Tangents are stored as a two-item list in the order in, out.
            startCachedTangents.Add(keyframe, new List<BotTangoSerial.Point>() { keyframe.InTangent, keyframe.OutTangent });
            startCachedHandleTypes.Add(keyframe, keyframe.HandleType);

        }

        foreach (MovementKeyframe keyframe in keyframes)
        {

            // Leaving a linear type replaces the linear side's tangent with a point along the
            // straight line to the neighbour and sets the desired X percent to 0.25. This reads
            // the old HandleType, so it must run before the new type is assigned.
            if (!HandleTypeIsLinear(handleType))
            {
                if (keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearIn)
                {
                    keyframe.desiredInXPercentForAutoBezier = .25f;
                    keyframe.InTangent = GetPostLinearConversionPoint(keyframe, true);
                }
                if (keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearOut)
                {
                    keyframe.desiredOutXPercentForAutoBezier = .25f;
                    keyframe.OutTangent = GetPostLinearConversionPoint(keyframe, false);
                }
                if (keyframe.HandleType == MovementKeyframe.KeyframeHandleType.LinearBoth)
                {
                    keyframe.desiredOutXPercentForAutoBezier = .25f;
                    keyframe.InTangent = GetPostLinearConversionPoint(keyframe, true);
                    keyframe.desiredInXPercentForAutoBezier = .25f;
                    keyframe.OutTangent = GetPostLinearConversionPoint(keyframe, false);
                }
            }

            keyframe.HandleType = handleType;

            // Non-linear targets recache their desired X values and rebalance the auto bezier
            // before tangents are updated; linear targets skip this.
            if (!HandleTypeIsLinear(handleType))
            {
                keyframe.CacheDesiredXForAutoBezier();
                keyframe.ReballanceAutoBezier(true);
            }
            keyframe.UpdateTangents(true);
        }

        // A List<MovementKeyframe> cannot be passed as a List<BotKeyframe>, so the items are
        // copied into a new list; each affected track then gets one change event holding its own
        // keyframes.
        List<BotKeyframe> botKeyframes = new List<BotKeyframe>();
        foreach (MovementKeyframe keyframe in keyframes)
        {
            botKeyframes.Add(keyframe);
        }

        Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToUpdate = AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(botKeyframes);
        foreach (var track in tracksToUpdate.Keys)
        {
            EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(track, tracksToUpdate[track], false));
        }


        // The toggles are refreshed so the highlight follows the new type before the type change
        // is announced.
        UpdateSelectionState();
        EventsManager.Instance.SendEvent(new UIEvent_KeyframesHandleTypeChanged(keyframes));

        Dictionary<MovementKeyframe, List<BotTangoSerial.Point>> endCachedTangents = new Dictionary<MovementKeyframe, List<BotTangoSerial.Point>>();
        foreach (MovementKeyframe keyframe in keyframes)
        {
            endCachedTangents.Add(keyframe, new List<BotTangoSerial.Point>() { keyframe.InTangent, keyframe.OutTangent });
        }

        StudioUndo.Instance.RegisterCommandState(new KeyframeHandleTypeChangedCommandState(keyframes, startCachedHandleTypes, handleType, startCachedTangents, endCachedTangents));
    }

    /// <summary>
    /// Builds a tangent toward the previous keyframe for an in tangent or the next one for an out
    /// tangent. Since x = 0.25·|dt|/√(1+slope²) and y = slope·x, the point lies on the line between
    /// the two keyframes at a length of a quarter of the gap in seconds. Example: FPS 30, frames 30
    /// and 60, movements 0 and 1: slope 1, x ≈ 0.177, y ≈ 0.177. With no neighbour it returns (-1,
    /// 0) or (1, 0).
    /// </summary>
    private BotTangoSerial.Point GetPostLinearConversionPoint(MovementKeyframe keyframe, bool inTangent)
    {
        BotKeyframe keyframeAlt = inTangent ? keyframe.animationTrack.GetKeyframeBeforeKeyframe(keyframe) : keyframe.animationTrack.GetKeyframeAfterKeyframe(keyframe);
        if (keyframeAlt == null)
        {
            return new BotTangoSerial.Point(inTangent ? -1 : 1, 0);
        }

        MovementKeyframe northBoundKeyframe = keyframeAlt as MovementKeyframe;
        float fps = keyframe.animationTrack.parentClip.FPS;
        float slope = (northBoundKeyframe.Movement - keyframe.Movement) / (northBoundKeyframe.Frame / fps - keyframe.Frame / fps);

        float normalOffset = Mathf.Abs(northBoundKeyframe.Frame / fps - keyframe.Frame / fps) * .25f / Mathf.Sqrt(1 + (slope * slope));
        // An in tangent points back in time, so x is negated; y is derived afterwards from the
        // slope, which keeps the point on the line.
        if (inTangent)
        {
            normalOffset *= -1;
        }

        float yOffset = slope * normalOffset;

        return new BotTangoSerial.Point(normalOffset, yOffset);
    }


    public void HandleSmoothClick()
    {
        ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.FreeSmooth);
    }

    public void HandleBrokenClick()
    {
        ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.Broken);
    }

    /// <summary>
    /// Changes no keyframes; it opens the sub-menu, clears the linear toggle's look and resets the
    /// mouse-in flag until a pointer enter event sets it.
    /// </summary>
    public void HandleLinearClick()
    {
        linearTypeSelection.SetActive(true);
        linearToggle.SetState(false, false);
        linearTypeShown = true;
        linearTypeMouseIn = false;
    }

    public void HandleAutoClick()
    {
        ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.AutoSmooth);
    }


    /// <summary>
    /// 0, 1 and 2 map to LinearIn, LinearOut and LinearBoth; any other value only closes the menu.
    /// </summary>
    public void HandleLinearTypeClick(int type)
    {
        linearTypeSelection.SetActive(false);
        linearTypeShown = false;
        switch (type)
        {
            case 0:
                ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.LinearIn);
                break;
            case 1:
                ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.LinearOut);
                break;
            case 2:
                ChangeSelectedKeyframeHandleType(MovementKeyframe.KeyframeHandleType.LinearBoth);
                break;
        }
    }

    public void OnTypeMouseExit()
    {
        linearTypeMouseIn = false;
    }

    public void OnTypeMouseEnter()
    {
        linearTypeMouseIn = true;
    }

    /// <summary>
    /// A left press while the sub-menu is open and the pointer is outside it closes the menu
    /// without changing keyframes; presses inside are left for HandleLinearTypeClick.
    /// </summary>
    public void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (linearTypeShown && !linearTypeMouseIn)
            {
                linearTypeSelection.SetActive(false);
                linearTypeShown = false;
            }
        }
    }

    #region Event Handling
    /// <summary>
    /// Reacts only to undo-stack changes that contain a handle-type command. Register is skipped
    /// because ChangeSelectedKeyframeHandleType has already refreshed and notified by then; every
    /// other change type refreshes the toggles and re-notifies the tracks.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        {//UIEvent_UndoStackChanged
            UIEvent_UndoStackChanged eventSubType = baseEvent as UIEvent_UndoStackChanged;
            if (eventSubType != null)
            {
                if (StudioUndo.CommandStateIsOrContainsType<KeyframeHandleTypeChangedCommandState>(eventSubType.commandState))
                {
                    if (eventSubType.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
                    {
                        UpdateSelectionState();

                        List<BotKeyframe> botKeyframes = new List<BotKeyframe>();

                        // botKeyframes is shared across iterations, so each state's track lookup
                        // also includes the keyframes of the states before it.
                        List<KeyframeHandleTypeChangedCommandState> states = StudioUndo.GetCommandStates<KeyframeHandleTypeChangedCommandState>(eventSubType.commandState);
                        foreach (KeyframeHandleTypeChangedCommandState state in states)
                        {
                            foreach (MovementKeyframe keyframe in state.keyframes)
                            {
                                botKeyframes.Add(keyframe);
                            }

                            Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksToUpdate = AnimationManager.Instance.selectedAnimationClip.GetTracksForKeyframes(botKeyframes);
                            foreach (var track in tracksToUpdate.Keys)
                            {
                                EventsManager.Instance.SendEvent(new UIEvent_AnimationKeyframesChanged(track, tracksToUpdate[track], false));
                            }
                        }

                    }
                }
            }
        }
    }

    #endregion


    /// <summary>
    /// True only for LinearIn, LinearOut and LinearBoth.
    /// </summary>
    private bool HandleTypeIsLinear(MovementKeyframe.KeyframeHandleType handleType)
    {
        return handleType == MovementKeyframe.KeyframeHandleType.LinearBoth
                    || handleType == MovementKeyframe.KeyframeHandleType.LinearIn
                    || handleType == MovementKeyframe.KeyframeHandleType.LinearOut;
    }
}
