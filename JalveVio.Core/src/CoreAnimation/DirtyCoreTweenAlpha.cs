/*
 * Fades a CanvasGroup and a list of SpriteRenderers together between two alpha values with
 * DOTween. Play can first snap every target to the starting alpha for its direction, then starts
 * one fade per target. It hands one of those fades to the base class as currentTweener, which then
 * gets the delay, looping and completion. SkipTo sets the end or start alpha at once.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
namespace JalveVio.Core.CoreAnimation
{
    public class DirtyCoreTweenAlpha : DirtyCoreTweener
    {
        [SerializeField]
        [EasyEditor.Inspector(group = "Alpha")]
        CanvasGroup canvasGroup;
        [SerializeField]
        List<SpriteRenderer> sprites;
        [SerializeField]
        [EasyEditor.BeginHorizontal]
        float startAlpha;
        [SerializeField]
        [EasyEditor.EndHorizontal]
        float endAlpha;
        [SerializeField]
        [EasyEditor.EndHorizontal]
        Ease ease = Ease.OutQuad;
        [SerializeField]
        [EasyEditor.BeginHorizontal]
        float duration;
        public override void Play(bool forward, TweenCallback onComplete, bool enforceStart = true)
        {
            // With neither target there is nothing to fade, and returning before base.Play leaves
            // no tween stored and onComplete uncalled.
            if (canvasGroup == null && sprites.Count == 0)
            {
                return;
            }
            if (enforceStart)
            {
                float enforcedAlpha = forward ? startAlpha : endAlpha;
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = enforcedAlpha;
                }
                foreach (var sprite in sprites)
                {
                    // The color is rebuilt so only alpha changes and the sprite's tint is kept.
                    sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, enforcedAlpha);
                }
            }
            float targetAlpha = forward ? endAlpha : startAlpha;
            // The CanvasGroup fade is tracked when present, otherwise the first sprite fade; the
            // other sprite fades run without the base class's delay, loop or completion callback.
            currentTweener = null;
            if (canvasGroup != null)
            {
                currentTweener = (canvasGroup.DOFade(targetAlpha, duration)).SetEase(ease);
            }
            foreach (var sprite in sprites)
            {
                var spriteTweener = (sprite.DOFade(targetAlpha, duration)).SetEase(ease);
                if (currentTweener == null)
                {
                    currentTweener = spriteTweener;
                }
            }
            base.Play(forward, onComplete, enforceStart);
        }
        /// <summary>
        /// Values are set directly; fades already running are not stopped here and keep moving
        /// them.
        /// </summary>
        public override void SkipTo(bool end)
        {
            if (end)
            {
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = endAlpha;
                }
                foreach (var sprite in sprites)
                {
                    sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, endAlpha);
                }
            }
            else
            {
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = startAlpha;
                }
                foreach (var sprite in sprites)
                {
                    sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, startAlpha);
                }
            }
        }
    }
}
