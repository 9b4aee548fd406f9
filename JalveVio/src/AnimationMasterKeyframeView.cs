/*
 * Stands for one frame in the master keyframe row, and the owning AnimationMasterKeyframesView
 * maps it to that frame. Pointer-down chooses add, toggle or replace selection from the modifier
 * keys held. A drag hands the frame to KeyframeDragHandler, hides this view and has the owner
 * spawn a replacement at the same frame; ending the drag destroys this view. As a box-selectable
 * it reports every BotKeyframe at its frame.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Transitionable;
using UnityEngine;
using UnityEngine.EventSystems;

public class AnimationMasterKeyframeView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IBoxSelectable {
    [SerializeField] private AnimationMasterKeyframesView masterKeyframesView = default;
    [SerializeField] private TransitionableObject selectedTransition = default;
    [SerializeField] private RectTransform container = default;
    [SerializeField] private CanvasGroup canvasGroup = default;
    [SerializeField] private UIBoxSelection boxSelection = default;

    public void Awake() {
        boxSelection.RegisterAdditionalBoxSelectable(this);
    }

    private void OnDestroy() {
        boxSelection.DeregestierAdditionalBoxSelectable(this);
    }

    /// <summary>
    /// This view leaves box selection first because SetDraggedKeyframeView, called below, unmaps it
    /// from its frame and later frame lookups for it would fail. For the same reason the frame is
    /// read before that call.
    /// </summary>
    public virtual void OnBeginDrag(PointerEventData eventData) {
        boxSelection.DeregestierAdditionalBoxSelectable(this);

        Vector2 localPoint = Vector2.zero;
        // A null camera is what RectTransformUtility expects for a screen-space overlay canvas.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, null, out localPoint);
        KeyframeDragHandler.Instance.HandleDragStart(localPoint, false, masterKeyframesView.GetFrameForView(this), 0);
        // Alpha 0 hides the dragged view while the replacement created next stands at the frame's
        // original position.
        canvasGroup.alpha = 0;
        masterKeyframesView.SetDraggedKeyframeView(this);
    }

    public virtual void OnDrag(PointerEventData eventData) {
        Vector2 localPoint = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, null, out localPoint);
        KeyframeDragHandler.Instance.HandleDrag(localPoint);
    }

    public virtual void OnEndDrag(PointerEventData eventData) {
        KeyframeDragHandler.Instance.HandleDragEnd();
        // The replacement spawned at drag start now represents the frame, so this dragged copy is
        // no longer needed.
        Destroy(gameObject);
    }

    public void OnPointerDown(PointerEventData eventData) {
        // Shift is tested first, so it takes precedence when Control or Command is also held.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
            masterKeyframesView.HandleMasterKeyframeMouseDown(this, true, false);
        }
        else if (Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.RightControl)) {
            masterKeyframesView.HandleMasterKeyframeMouseDown(this, false, true);
        }
        else {
            masterKeyframesView.HandleMasterKeyframeMouseDown(this, false, false);
        }
    }

    public void SetSelected(bool selected) {
        if (selected) {
            selectedTransition.Show();
        }
        else {
            selectedTransition.IgnoreNextSetInactive();
            selectedTransition.Hide();
        }
    }

    public RectTransform GetRectTransform() {
        return transform as RectTransform;
    }

    public List<ISelectable> GetSelectables() {
        // GetBotKeyframesForView fails if this view is no longer mapped to a frame, which is why
        // dragging views deregister from box selection.
        List<BotKeyframe> botKeyframes = masterKeyframesView.GetBotKeyframesForView(this);
        List<ISelectable> selectablesToReturn = new List<ISelectable>();

        foreach (var item in botKeyframes) {
            selectablesToReturn.Add(item);
        }

        return selectablesToReturn;
    }
}
