// Stand-in for DOTween's DOTween class (DG.Tweening): creates tweens and steps every live one once a frame on the engine loop.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> s_Tweens = new List<Tween>();
        private static TweenRunner s_Runner;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0f;
            return Add(null, duration, () => start = getter(), t => setter(start + (endValue - start) * t));
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            Vector2 start = Vector2.zero;
            return Add(null, duration, () => start = getter(), t => setter(start + (endValue - start) * t));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            Color start = Color.clear;
            return Add(null, duration, () => start = getter(), t => setter(start + (endValue - start) * t));
        }

        internal static Tweener Add(object target, float duration, System.Action begin, System.Action<float> apply)
        {
            if (s_Runner == null)
            {
                // No runner yet, or the world it lived in was torn down with its tweens.
                s_Tweens.Clear();
                GameObject runnerObject = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(runnerObject);
                s_Runner = runnerObject.AddComponent<TweenRunner>();
            }
            Tweener tween = new Tweener();
            tween.target = target;
            tween.duration = duration;
            tween.begin = begin;
            tween.apply = apply;
            s_Tweens.Add(tween);
            return tween;
        }

        /// <summary>Advances every live tween by dt seconds; the runner calls it each frame.</summary>
        internal static void Step(float dt)
        {
            foreach (Tween tween in s_Tweens.ToArray())
            {
                tween.Step(dt);
            }
            s_Tweens.RemoveAll(t => !t.active);
        }
    }

    internal sealed class TweenRunner : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Step(Time.deltaTime);
        }
    }
}
