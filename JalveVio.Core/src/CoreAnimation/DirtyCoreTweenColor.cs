/*
 * Tweens an Image's color between startColor and endColor with DOTween. Play picks the direction
 * and can snap to the starting color first, then base.Play adds delay, looping and completion to
 * the stored tween.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
namespace JalveVio.Core.CoreAnimation
{
    public class DirtyCoreTweenColor : DirtyCoreTweener
    {
        [SerializeField]
        [EasyEditor.Inspector(group = "Color")]
        public Image image;
        [SerializeField]
        [EasyEditor.BeginHorizontal]
        public Color startColor = Color.white;
        [SerializeField]
        [EasyEditor.EndHorizontal]
        public Color endColor = Color.white;
        [SerializeField]
        [EasyEditor.EndHorizontal]
        public Ease ease = Ease.OutQuad;
        [SerializeField]
        [EasyEditor.BeginHorizontal]
        public float duration;
        public override void Play(bool forward, TweenCallback onComplete, bool enforceStart = true)
        {
            if (enforceStart)
            {
                // Forward starts at startColor and ends at endColor; backward swaps the two.
                Color color = forward ? startColor : endColor;
                image.color = color;
            }
            Color targetColor = forward ? endColor : startColor;
            currentTweener = (image.DOColor(targetColor, duration)).SetEase(ease);
            base.Play(forward, onComplete, enforceStart);
        }
        /// <summary>
        /// Assigns the color at once; a running tween is not stopped by this.
        /// </summary>
        public override void SkipTo(bool end)
        {
            if (end)
            {
                image.color = endColor;
            }
            else
            {
                image.color = startColor;
            }
        }
    }
}
