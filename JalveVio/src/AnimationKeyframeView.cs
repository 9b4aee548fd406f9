/*
 * Shows one animation keyframe on a timeline and keeps its look and selection in step with the
 * editor. A pointer press updates the keyframe selection set, and drag gestures go to the shared
 * KeyframeDragHandler as points in the container's local space. Editor events trigger a recolor
 * from the track color, and keyframes on invalid tracks fade to a lower alpha. Configure must run
 * first, because it stores the keyframe that nearly every other method reads. Awaken and Sleep
 * register and deregister the view with the selection set, and Destroy (also run by OnDestroy)
 * undoes both registrations, null-checking each manager first.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnimationKeyframeView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IEventResponder, ISelectableView
{
    [SerializeField] protected AnimationPanel animationPanel;
    [SerializeField] protected RectTransform container;
    [SerializeField] protected List<Image> trackColorizeImages;
    [SerializeField] protected AnimationTrackColors colors;
    [SerializeField] protected CanvasGroup validCanvasGroup;

    /// <summary>
    /// Alpha used while the keyframe's track is in the clip's invalid list; otherwise the group
    /// sits at full alpha 1.
    /// </summary>
    [SerializeField] protected float invalidAlpha = 0.4f;

    /// <summary>
    /// Assigned only in Configure, so it is null before that call.
    /// </summary>
    public BotKeyframe keyframe { get; private set; }
    /// <summary>
    /// Stored by UpdatePosition; this class never applies it to the transform, but the audio
    /// subclass reads its y when sizing.
    /// </summary>
    protected Vector2 targetAnchoredPosition;

    public TransitionableObject selectedTransition;

    public void Awaken()
    {
        // Registers under the keyframe, then refreshes the selection visual so the view matches
        // the current selection immediately.
        StudioSelectionManager.Instance.KeyframeSelectionSet.RegisterSelectableView(keyframe, this);
        UpdateSelected();
    }

    public void Sleep()
    {
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.KeyframeSelectionSet.DeregisterSelectableView(this);
        }
    }

    public void Destroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.KeyframeSelectionSet.DeregisterSelectableView(this);
        }
    }

    public void OnDestroy() => Destroy();

    public virtual void Configure(BotKeyframe keyFrame)
    {
        keyframe = keyFrame;

        // Passing true subscribes this view to HandleEvent; Destroy passes false to unsubscribe.
        EventsManager.Instance.RegisterResponder(this, true);
        UpdateSelected();

        UpdateColor();

        // false sets the alpha instantly instead of tweening, which suits first-time setup.
        UpdateValid(false);
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        //find where the drag started
        Vector2 localMousePosition;
        // A null camera is what RectTransformUtility expects for a screen-space overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, null, out localMousePosition);

        // Starting value for the drag: Movement for a movement keyframe, 1 or 0 for an on/off
        // keyframe, 1 for a trigger, and 0 for any other type. The checks are separate ifs, so a
        // later match would overwrite an earlier one.
        float value = 0f;
        if (keyframe is MovementKeyframe)
        {
            value = (keyframe as MovementKeyframe).Movement;
        }
        if (keyframe is OnOffKeyframe)
        {
            value = (keyframe as OnOffKeyframe).on ? 1f : 0f;
        }
        if (keyframe is TriggerKeyframe)
        {
            value = 1f;
        }

        KeyframeDragHandler.Instance.HandleDragStart(localMousePosition, false, keyframe.Frame, value);
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        //find the current position when dragged
        Vector2 localMousePosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, null, out localMousePosition);

        KeyframeDragHandler.Instance.HandleDrag(localMousePosition);
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        KeyframeDragHandler.Instance.HandleDragEnd();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Read before any change, so the Ctrl/Cmd toggle acts on the state at the moment of the
        // click.
        bool thiskeyFrameIsSelected = StudioSelectionManager.Instance.KeyframeSelectionSet.itemIsSelected(keyframe);
        // Shift always adds, Ctrl/Cmd toggles, and a plain click replaces the selection only when
        // this keyframe is not already selected. A plain click on a keyframe inside a
        // multi-selection therefore leaves the whole group selected.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            StudioSelectionManager.Instance.KeyframeSelectionSet.AddToSelection(keyframe);
        }
        else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.RightCommand))
        {
            if (thiskeyFrameIsSelected)
            {
                StudioSelectionManager.Instance.KeyframeSelectionSet.RemoveFromSelection(keyframe);
            }
            else
            {
                StudioSelectionManager.Instance.KeyframeSelectionSet.AddToSelection(keyframe);
            }
        }
        else
        {
            if (!thiskeyFrameIsSelected)
            {
                StudioSelectionManager.Instance.KeyframeSelectionSet.SetSelection(keyframe);
            }
        }
    }

    public virtual void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_AnimationTrackCreated keyframeCreatedEvent)
        {
            UpdateColor();
            UpdateValid(true);
        } else if(baseEvent is UIEvent_AnimationTracksIndexesChanged indxChangedEvent)
        {
            UpdateColor();
        }else if(baseEvent is UIEvent_AnimationTracksRemoved tracksRemovedEvent)
        {
            // The recolor is skipped when this keyframe's own track is among the removed ones; the
            // validity refresh still runs.
            if (!tracksRemovedEvent.animationTracks.Contains(keyframe.animationTrack))
            {
                UpdateColor();
            }

            UpdateValid(true);
        }
        else if (baseEvent is UIEvent_UndoStackChanged undoStackChangedEvent)
        {
            //this covers the case where the keyframe was re-instanciated after creation by an undo
            if (StudioUndo.CommandStateIsOrContainsType<AnimationTracksRemovedCommandState>(undoStackChangedEvent.commandState)
                                        || StudioUndo.CommandStateIsOrContainsType<AnimationTrackAddedCommandState>(undoStackChangedEvent.commandState)
                                        || StudioUndo.CommandStateIsOrContainsType<AnimationTracksIndexesChangedCommandState>(undoStackChangedEvent.commandState))
            {
                // Undo-stack changes of type Register do not recolor; only the other change types
                // do.
                if (undoStackChangedEvent.stackChangeType != UIEvent_UndoStackChanged.StackChangeType.Register)
                {
                    UpdateColor();
                }
            }
        }
    }

    void UpdateSelected()
    {
        if (StudioSelectionManager.Instance.KeyframeSelectionSet.itemIsSelected(keyframe))
        {
            SetViewSelected();
        }
        else
        {
            SetViewUnselected();
        }
    }

    public virtual void UpdatePosition(Vector2 targetAnchoredPosition)
    {
        this.targetAnchoredPosition = targetAnchoredPosition;
    }

    public virtual void UpdateColor()
    {
        // An empty list skips the color lookup entirely.
        if (trackColorizeImages.Count >0)
        {
            Color mainColor = colors.GetTrackColorsForTrack(keyframe.animationTrack).primary;
            foreach (var image in trackColorizeImages)
            {
                image.color = mainColor;
            }
        }
    }

    public void SetViewSelected()
    {
        selectedTransition.Show();
    }

    public void SetViewUnselected()
    {
        selectedTransition.IgnoreNextSetInactive();
        selectedTransition.Hide();
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public ISelectable GetSelectable()
    {
        return keyframe;
    }

    public void UpdateValid(bool animated)
    {
        // Animated changes tween the alpha over 0.25 s with OutQuad; otherwise it is set in one
        // step.
        if (AnimationManager.Instance.selectedAnimationClip.GetInvalidAnimationTracks().Contains(keyframe.animationTrack))
        {
            if (animated)
            {
                validCanvasGroup.DOFade(invalidAlpha, 0.25f).SetEase(Ease.OutQuad);
            }
            else
            {
                validCanvasGroup.alpha = invalidAlpha;
            }
        }
        else
        {
            if (animated)
            {
                validCanvasGroup.DOFade(1f, 0.25f).SetEase(Ease.OutQuad);
            }
            else
            {
                validCanvasGroup.alpha = 1f;
            }
        }
    }
}
