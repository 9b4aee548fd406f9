/*
 * Moves a knob inside a box bounded by two anchor rects and turns pointer drags on it into
 * normalized 0–1 coordinates for a PoseBlendViewPrefab. Configure must run before UpdatePosition,
 * because it caches the RectTransform that method writes. Pointer down and up begin and end
 * expression on the view prefab, and a drag jogs it toward the normalized point. While locked, the
 * pointer-down, pointer-up and drag handlers return without acting.
 */
using UnityEngine;
using JalveVio.Bottango;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine.EventSystems;
using TMPro;
using JalveVio.Core.Transitionable;
using UnityEngine.UI;

public class PoseBlend2DDragger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private RectTransform transformRT;

    public RectTransform anchor0;
    public RectTransform anchor1;
    public RectTransform dragPositionParent;

    public CanvasGroup knobDisabledGroup;

    private PoseBlend poseBlend;
    private PoseBlendViewPrefab viewPrefab;

    private bool locked = false;

    public void Configure(PoseBlend poseBlend, PoseBlendViewPrefab viewPrefab)
    {
        transformRT = transform as RectTransform;
        this.poseBlend = poseBlend;
        this.viewPrefab = viewPrefab;
    }

    public void UpdatePosition(Vector2 position)
    {
        // Maps normalized 0–1 coordinates onto the span between the anchors, axis by axis. With
        // anchor0.x = -100, anchor1.x = 100 and position.x = 0.25, x becomes -50. Lerp clamps its
        // factor, so values outside 0–1 stop at an anchor.
        transformRT.anchoredPosition = new Vector2(Mathf.Lerp(anchor0.anchoredPosition.x, anchor1.anchoredPosition.x, position.x),
            Mathf.Lerp(anchor0.anchoredPosition.y, anchor1.anchoredPosition.y, position.y));
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if(locked)
        {
            return;
        }
        viewPrefab.BeginExpress();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (locked)
        {
            return;
        }
        viewPrefab.EndExpress();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (locked)
        {
            return;
        }

        Vector2 movement = Vector2.zero;        
        Vector2 draggedPosScreenPos = eventData.position;
        // The pointer is converted into dragPositionParent's local space, and the anchors'
        // anchoredPosition values are compared against this point below.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(dragPositionParent, draggedPosScreenPos, CameraControl.Instance.GetCamera(), out movement);
        // Clamp takes anchor0 as the minimum corner and anchor1 as the maximum, so a pointer
        // outside the box pins the target to its edge.
        movement.x = Mathf.Clamp(movement.x, anchor0.anchoredPosition.x, anchor1.anchoredPosition.x);
        movement.y = Mathf.Clamp(movement.y, anchor0.anchoredPosition.y, anchor1.anchoredPosition.y);
        // This is the inverse of UpdatePosition. With anchors at -100 and 100, a local x of 150 is
        // clamped to 100 and becomes 1, while a local x of 0 becomes 0.5.
        Vector2 revisedMovement = new Vector2(Mathf.InverseLerp(anchor0.anchoredPosition.x, anchor1.anchoredPosition.x, movement.x),
            Mathf.InverseLerp(anchor0.anchoredPosition.y, anchor1.anchoredPosition.y, movement.y));       

        viewPrefab.JogToTarget(revisedMovement.x, revisedMovement.y);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }

    public void LockInteractivity()
    {
        locked = true;
        // Dims the knob to 40% opacity while the pointer handlers ignore input.
        // UnlockInteractivity restores full opacity.
        knobDisabledGroup.alpha = 0.4f;
    }

    public void UnlockInteractivity()
    {
        locked = false;
        knobDisabledGroup.alpha = 1f;
    }
}
