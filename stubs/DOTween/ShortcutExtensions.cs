// Stand-in for DOTween's shortcut extensions (DG.Tweening): DOFade/DOColor/DOMove/DOLocalMove/DOAnchorPos tweens on Unity objects.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float start = 0f;
            return DOTween.Add(target, duration, () => start = target.alpha,
                t => target.alpha = start + (endValue - start) * t);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float start = 0f;
            return DOTween.Add(target, duration, () => start = target.color.a,
                t => target.color = WithAlpha(target.color, start + (endValue - start) * t));
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            float start = 0f;
            return DOTween.Add(target, duration, () => start = target.color.a,
                t => target.color = WithAlpha(target.color, start + (endValue - start) * t));
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            Color start = Color.clear;
            return DOTween.Add(target, duration, () => start = target.color,
                t => target.color = start + (endValue - start) * t);
        }

        /// <summary>
        /// DOMove, DOLocalMove and DOAnchorPos here lack the optional snapping argument that
        /// DOTween's versions take; only DOAnchorPos3D keeps it, rounding each axis when it is set.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            return DOTween.Add(target, duration, () => start = target.position,
                t => target.position = start + (endValue - start) * t);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            return DOTween.Add(target, duration, () => start = target.localPosition,
                t => target.localPosition = start + (endValue - start) * t);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            Vector2 start = Vector2.zero;
            return DOTween.Add(target, duration, () => start = target.anchoredPosition,
                t => target.anchoredPosition = start + (endValue - start) * t);
        }

        public static Tweener DOAnchorPos3D(this RectTransform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 start = Vector3.zero;
            return DOTween.Add(target, duration, () => start = target.anchoredPosition3D,
                t => target.anchoredPosition3D = Snap(start + (endValue - start) * t, snapping));
        }

        private static Color WithAlpha(Color c, float alpha)
        {
            return new Color(c.r, c.g, c.b, alpha);
        }

        private static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
        }
    }
}
