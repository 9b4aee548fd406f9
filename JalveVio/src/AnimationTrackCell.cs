/*
 * Drives one row of the animation track tree for a single BotAnimationTrack. Configure reads the
 * track from the item data and records each image's starting color. It then picks graph, dope or
 * simulate presentation from the animation panel and registers the row with the track selection
 * set. After that, broadcast events switch modes, recolor the row, refresh its validity or expand
 * it when markers land on the track. Expanding rebuilds the layout and sends an expansion event so
 * other views can re-place their content, and adding a keyframe records an undoable command.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using DG.Tweening;
using System.Collections.Generic;
using Crosstales.FB.Util;
using JalveVio.Core.CoreAnimation;
using JalveVio.Core.UI;
using TMPro;

public class AnimationTrackCell : TonicTreeViewItemView, IEventResponder, ISelectableView
{
    public TextMeshProUGUI trackName;
    public RectTransform keyframeCenter;

    public List<Image> colorizePrimary;
    public List<Image> colorizeSecondary;

    /// <summary>
    /// Starting colors of every primary and secondary image, captured once in Configure so dope and
    /// simulate modes can restore them after graph mode recolors.
    /// </summary>
    Dictionary<Image, Color> originalColors = new Dictionary<Image, Color>();
    public float invalidAlpha = 0.4f;
    public DirtyCoreTweener expandTweener;
    public Sprite unExpandedHeaderImage;
    public Sprite expandedHeaderImage;
    public Image headerImage;
    public BotAnimationTrack animationTrack { get; private set; }

    public AnimationTrackColors colorsProvider;
    public AnimationTracksView tracksView;
    public bool isExpanded { get; protected set; }
    public RectTransform transformToRebuildOnExpansion;
    public AnimationTrackScrollPasser scrollPasser;
    public GameObject addKeyframeButtonParent;
    public GameObject addKeyframeButton;

    public CanvasGroup validCanvasGroup;
    public GameObject invalidIconParent;

    public Transform subcellParent;

    public GameObject expandImageGO;

    /// <summary>
    /// Set in Configure so OnDestroy deregisters only a view that was actually registered.
    /// </summary>
    protected bool configured = false;
    protected List<AnimationTrackBaseSubcell> spawnedSubcells;
    /// <summary>
    /// Registration follows enable state, so a disabled row receives no events.
    /// </summary>
    private void OnEnable()
    {
        EventsManager.Instance.RegisterResponder(this, true);
    }

    private void OnDisable()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);
        configured = true;
        if (subcellParent != null)
        {
            // Rows start collapsed, so their subcells start hidden.
            subcellParent.gameObject.SetActive(false);
        }

        animationTrack = ((AnimationTrackCellTreeViewItemData)item.data).track;

        foreach (Image colorizable in colorizePrimary)
        {
            // An Image may appear only once across both lists, because Dictionary.Add throws on a
            // duplicate key.
            originalColors.Add(colorizable, colorizable.color);
        }
        foreach (Image colorizable in colorizeSecondary)
        {
            originalColors.Add(colorizable, colorizable.color);
        }

        DrawSubcells();

        isExpanded = false;
        headerImage.sprite = unExpandedHeaderImage;

        // Graph is checked before dope, and anything else counts as simulate mode.
        if (tracksView.animationPanel.InGraph)
        {
            SetGraph();
        }
        else if (tracksView.animationPanel.InDope)
        {
            SetDope();
        }
        else
        {
            SetSimulate();
        }

        StudioSelectionManager.Instance.AnimationTrackSelectionSet.RegisterSelectableView(animationTrack, this);
        scrollPasser.Configure(tracksView.animationPanel.activeAnimationView);

        // Unanimated on first setup, so the dimmed or full alpha applies at once with no fade.
        UpdateValidState(false);
    }

    public virtual void OnDestroy()
    {
        if (configured && StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.AnimationTrackSelectionSet.DeregisterSelectableView(this);
        }
    }

    public void UpdateColors()
    {
        // Track colors apply only in graph mode; in other modes the recorded original colors stay.
        if (!tracksView.animationPanel.InGraph)
        {
            return;
        }

        AnimationTrackColors.TrackColors trackColors = colorsProvider.GetTrackColorsForTrack(animationTrack);
        foreach (Image colorizable in colorizePrimary)
        {
            colorizable.color = trackColors.primary;
        }
        foreach (Image colorizable in colorizeSecondary)
        {
            colorizable.color = trackColors.secondary;
        }
    }

    protected virtual void DrawSubcells()
    {
        // noop
    }

    protected virtual void SetGraph()
    {
        UpdateColors();
        addKeyframeButtonParent.gameObject.SetActive(true);
    }

    protected virtual void SetDope()
    {
        foreach (var pair in originalColors)
        {
            pair.Key.color = pair.Value;
        }
        addKeyframeButtonParent.gameObject.SetActive(true);
    }

    protected virtual void SetSimulate()
    {
        foreach (var pair in originalColors)
        {
            pair.Key.color = pair.Value;
        }
        addKeyframeButtonParent.gameObject.SetActive(false);
    }

    public virtual float GetKeyframeYLocalOffset(BotAnimationTrack animationTrackForPosition)
    {
        // The cell's own y plus the keyframe anchor's y within it; a cell at -120 with its center
        // at -15 gives -135. The base ignores the argument.
        return (transform as RectTransform).anchoredPosition.y + keyframeCenter.anchoredPosition.y;
    }

    protected bool valid = true;
    public virtual void ToggleExpand(bool playTweener)
    {
        // Subcell visibility is flipped from the state before the toggle, so expanding shows them
        // and collapsing hides them.
        if (subcellParent != null)
        {
            if (isExpanded)
            {
                subcellParent.gameObject.SetActive(false);
            }
            else
            {
                subcellParent.gameObject.SetActive(true);
            }
        }

        if (isExpanded)
        {
            if (playTweener)
            {
                expandTweener.Play(false);
            }
            isExpanded = false;
            headerImage.sprite = unExpandedHeaderImage;
        }
        else
        {
            if (playTweener)
            {
                expandTweener.Play(true);
            }
            isExpanded = true;
            headerImage.sprite = expandedHeaderImage;
        }

        // The layout is rebuilt before the event goes out, so listeners reading track positions
        // see the new sizes.
        LayoutRebuilder.ForceRebuildLayoutImmediate(transformToRebuildOnExpansion);
        EventsManager.Instance.SendEvent(new UIEvent_AnimationTrackExpansionChanged(animationTrack, isExpanded));
    }

    public virtual void HandleAddKeyframeClicked()
    {
        // Tracks without an animatable get nothing, and nothing happens when a keyframe already
        // sits on the selected frame.
        if (animationTrack.animatable != null)
        {
            BotKeyframe existingKeyframe = animationTrack.GetKeyframeFromFrame(AnimationManager.Instance.SelectedFrame);
            if (existingKeyframe == null)
            {
                // Uses the driver's current target as the value at the selected frame; a non-empty
                // result lists keyframes to insert, possibly on other tracks.
                List<BotAnimationTrack.KeyframeInsertResult> insertionsNeeded = animationTrack.SetKeyframeOrGetAnInsert(animationTrack.animatable.GetAnimatableDriver().GetCurrentTarget(), AnimationManager.Instance.SelectedFrame);
                if (insertionsNeeded.Count > 0)
                {
                    List<KeyframeInsertionNeighbor> neighbors = new List<KeyframeInsertionNeighbor>();
                    Dictionary<BotAnimationTrack, List<BotKeyframe>> tracksAndKeyframesToAddToThem = new Dictionary<BotAnimationTrack, List<BotKeyframe>>();
                    foreach (BotAnimationTrack.KeyframeInsertResult insert in insertionsNeeded)
                    {
                        if (insert.prevNeighbor != null)
                            neighbors.Add(insert.prevNeighbor);
                        if (insert.nextNeighbor != null)
                            neighbors.Add(insert.nextNeighbor);

                        // Inserted keyframes are grouped per owning track, so one undo command can
                        // cover several tracks.
                        if (!tracksAndKeyframesToAddToThem.ContainsKey(insert.insertedFrame.animationTrack))
                        {
                            tracksAndKeyframesToAddToThem.Add(insert.insertedFrame.animationTrack, new List<BotKeyframe>());
                        }
                        tracksAndKeyframesToAddToThem[insert.insertedFrame.animationTrack].Add(insert.insertedFrame);
                    }

                    KeyframesAddedCommandState commandState = new KeyframesAddedCommandState(tracksAndKeyframesToAddToThem, neighbors);
                    // Only registered when insertions were returned; an empty result records no
                    // command.
                    StudioUndo.Instance.RegisterCommandState(commandState);
                }
            }
        }
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AnimationViewEnteredGraph)
        {
            SetGraph();
        }
        else if (baseEvent is UIEvent_AnimationViewEnteredDope)
        {
            SetDope();
        }
        else if (baseEvent is UIEvent_AnimationViewEnteredSimulate)
        {
            SetSimulate();
        }
        else if (baseEvent is UIEvent_AnimationTracksRemoved ||
                 baseEvent is UIEvent_AnimationTrackCreated)
        {
            // Adding or removing any track can change both the colors and the validity of this
            // one, so both are refreshed with animation.
            UpdateColors();
            UpdateValidState(true);
        }
        else if (baseEvent is UIEvent_UndoStackChanged undoStackChanged)
        {
            // Only undo-stack changes other than registration, and only those involving track add
            // or remove commands, trigger a recolor.
            if ((StudioUndo.CommandStateIsOrContainsType<AnimationTracksRemovedCommandState>(undoStackChanged.commandState) ||
             StudioUndo.CommandStateIsOrContainsType<AnimationTrackAddedCommandState>(undoStackChanged.commandState)) &&
             undoStackChanged.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
            {
                UpdateColors();
            }
        }
        else if (baseEvent is UIEvent_AnimationMarkersAdded markersAdded)
        {
            foreach (var marker in markersAdded.markers)
            {
                // After the first matching marker expands the row, isExpanded is true, so later
                // markers do not toggle it back.
                if (marker.parentTrack == animationTrack && !isExpanded)
                {
                    ToggleExpand(true);
                }
            }
        }
    }

    //---- ISELECTABLEVIEW ----
    public void SetViewSelected()
    {
    }

    public void SetViewUnselected()
    {
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public ISelectable GetSelectable()
    {
        // Returns the same track object registered with the selection set in Configure.
        return animationTrack;
    }

    //---- ANIMATED VALIDITY ---
    public virtual void UpdateValidState(bool animated)
    {
        // Validity is read fresh from the clip's invalid-track list on each call.
        if (animationTrack.parentClip.GetInvalidAnimationTracks().Contains(animationTrack))
        {
            valid = false;
            if (validCanvasGroup != null)
            {
                if (animated)
                {
                    // Invalid rows fade to 0.4 alpha over 0.25 seconds, or snap there when not
                    // animated.
                    validCanvasGroup.DOFade(0.4f, 0.25f).SetEase(Ease.OutQuad);
                }
                else
                {
                    validCanvasGroup.alpha = 0.4f;
                }
            }

            // Each optional reference is null-checked, so rows without a button, canvas group or
            // icon still work.
            if (addKeyframeButton != null)
            {
                addKeyframeButton.gameObject.SetActive(false);
            }


            if (invalidIconParent != null)
            {
                invalidIconParent.SetActive(true);
            }
        }
        else
        {
            valid = true;

            if (validCanvasGroup != null)
            {
                if (animated)
                {
                    validCanvasGroup.DOFade(1, 0.25f).SetEase(Ease.OutQuad);
                }
                else
                {
                    validCanvasGroup.alpha = 1;
                }
            }

            if (addKeyframeButton != null)
            {
                addKeyframeButton.gameObject.SetActive(true);
            }

            if (invalidIconParent != null)
            {
                invalidIconParent.SetActive(false);
            }
        }
    }
}
