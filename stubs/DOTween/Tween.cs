// Stand-in for DOTween's Tween and Tweener (DG.Tweening): a value animation stepped on the engine loop by Time.deltaTime.
using System;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal TweenCallback onUpdate;
        internal bool active = true;

        private bool started;
        private float elapsed;

        /// <summary>Reads the start value; called when the tween starts (after its delay).</summary>
        internal Action begin;
        /// <summary>Writes the value at an eased position, 0 = start value, 1 = end value.</summary>
        internal Action<float> apply;

        /// <summary>Stops the tween; with complete it first jumps to the end and fires OnComplete.</summary>
        public void Kill(bool complete = false)
        {
            if (!active)
            {
                return;
            }
            if (complete)
            {
                Finish();
            }
            active = false;
        }

        /// <summary>Advances by dt seconds; at the last loop's end writes the end value and fires OnComplete.</summary>
        internal void Step(float dt)
        {
            if (!active)
            {
                return;
            }
            UnityEngine.Object unityTarget = target as UnityEngine.Object;
            if (target != null && unityTarget == null)
            {
                // The target was destroyed: the tween dies quietly.
                active = false;
                return;
            }
            if (delay > 0f)
            {
                delay -= dt;
                if (delay > 0f)
                {
                    return;
                }
                dt = -delay;
                delay = 0f;
            }
            Start();
            elapsed += dt;
            int loopsDone = duration > 0f ? (int)(elapsed / duration) : Math.Max(loops, 1);
            if (loops >= 0 && loopsDone >= Math.Max(loops, 1))
            {
                Finish();
                return;
            }
            float position = duration > 0f ? (elapsed - loopsDone * duration) / duration : 1f;
            bool backwards = loopType == LoopType.Yoyo && loopsDone % 2 == 1;
            apply(Evaluate(backwards ? 1f - position : position));
            onUpdate?.Invoke();
        }

        private void Start()
        {
            if (!started)
            {
                started = true;
                begin?.Invoke();
            }
        }

        private void Finish()
        {
            Start();
            bool endsAtStart = loopType == LoopType.Yoyo && loops > 1 && loops % 2 == 0;
            apply(endsAtStart ? 0f : 1f);
            onUpdate?.Invoke();
            active = false;
            // Infinite loops never complete.
            if (loops >= 0)
            {
                onComplete?.Invoke();
            }
        }

        private float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return t * (2f - t);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                default:
                    return t;
            }
        }
    }

    public class Tweener : Tween
    {
    }
}
