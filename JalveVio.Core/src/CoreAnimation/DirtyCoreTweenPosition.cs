/*
 * Moves its own transform between two stored positions with DOTween. For a RectTransform it tweens
 * anchoredPosition3D; otherwise it tweens localPosition or world position, depending on local.
 * Play snaps to the start for its direction when enforceStart is set and stores the move as
 * currentTweener for base.Play. SkipTo jumps to either end, and two context-menu commands copy the
 * current position into the start or end field.
 */
using UnityEngine;
using DG.Tweening;
namespace JalveVio.Core.CoreAnimation
{
    public class DirtyCoreTweenPosition : DirtyCoreTweener
    {
        [SerializeField]
        [EasyEditor.Inspector(group = "Position")]
        Vector3 startPosition = Vector3.zero;
        [SerializeField]
        Vector3 endPosition = Vector3.zero;
        /// <summary>
        /// Ignored when the transform is a RectTransform.
        /// </summary>
        [SerializeField]
        bool local = true;
        [SerializeField]
        [EasyEditor.EndHorizontal]
        Ease ease = Ease.OutQuad;
        [SerializeField]
        [EasyEditor.BeginHorizontal]
        float duration;
        public override void Play(bool forward, TweenCallback onComplete, bool enforceStart = true)
        {
            // A RectTransform also derives from Transform, so this test makes anchored positioning
            // win over plain positions.
            if (transform is RectTransform)
            {
                if (enforceStart)
                {
                    var enforcedPosition = forward ? startPosition : endPosition;
                    ((RectTransform)transform).anchoredPosition3D = enforcedPosition;
                }
                var targetPosition = forward ? endPosition : startPosition;
                // DOAnchorPos3D's third argument turns off snapping to whole numbers.
                currentTweener = (((RectTransform)transform).DOAnchorPos3D(targetPosition, duration, false)).SetEase(ease);
            }
            else
            {
                if (enforceStart)
                {
                    var enforcedPosition = forward ? startPosition : endPosition;
                    if (local)
                    {
                        transform.localPosition = enforcedPosition;
                    }
                    else
                    {
                        transform.position = enforcedPosition;
                    }
                }
                var targetPosition = forward ? endPosition : startPosition;
                Tweener onCompleteTweener = null;
                if (local)
                {
                    // Not sure what's going on here, but coreTweener wasn't getting cleared out when I didn't save these two lines off to 'currentTweener' instead of 'onCompleteTweener' 
                    // And I don't have the energy to figure out WHY.... 
                    currentTweener = (transform.DOLocalMove(targetPosition, duration)).SetEase(ease);
                }
                else
                {
                    currentTweener = (transform.DOMove(targetPosition, duration)).SetEase(ease);
                }
                if (onComplete != null)
                {
                    onCompleteTweener.OnComplete(onComplete);
                }
            }
            // The base class attaches delay, looping and completion to currentTweener.
            base.Play(forward, onComplete, enforceStart);
        }
        public override void SkipTo(bool end)
        {
            // Sets the position immediately without stopping a running move.
            if (transform is RectTransform)
            {
                ((RectTransform)transform).anchoredPosition3D = end ? endPosition : startPosition;
            }
            else
            {
                if (end)
                {
                    if (local)
                    {
                        transform.localPosition = endPosition;
                    }
                    else
                    {
                        transform.position = endPosition;
                    }
                }
                else
                {
                    if (local)
                    {
                        transform.localPosition = startPosition;
                    }
                    else
                    {
                        transform.position = startPosition;
                    }
                }
            }
        }
        /// <summary>
        /// Runs from the component's Inspector context menu; it stores the current anchored
        /// position or localPosition as the start, even when local is false.
        /// </summary>
        [ContextMenu("Set Current To Start")]
        public void SetCurrentToStart()
        {
            if (transform is RectTransform)
                startPosition = ((RectTransform)transform).anchoredPosition3D;
            else
                startPosition = transform.localPosition;
        }
        /// <summary>
        /// Same capture as SetCurrentToStart, written to endPosition.
        /// </summary>
        [ContextMenu("Set Current To End")]
        public void SetCurrentToEnd()
        {
            if (transform is RectTransform)
                endPosition = ((RectTransform)transform).anchoredPosition3D;
            else
                endPosition = transform.localPosition;
        }
    }
}
