/*
 * Base for single-property tweens. A subclass's Play creates a DOTween tweener, stores it in
 * currentTweener and then calls this Play, which adds delay, infinite looping and a completion
 * wrapper. currentTweener also serves as the playing flag that IsPlaying reads. Kill stops it and
 * can jump to the end state through SkipTo.
 */
using System;
using UnityEngine;
using DG.Tweening;
namespace JalveVio.Core.CoreAnimation
{
    public abstract class DirtyCoreTweener : MonoBehaviour
    {
        [SerializeField]
        public string id;
        [SerializeField]
        [EasyEditor.BeginHorizontal]
        [EasyEditor.Inspector(group = "Additional Settings", foldable = true, order = 200)]
        protected float delay;
        [SerializeField]
        [EasyEditor.Inspector(order = 200)]
        protected bool loop;
        [SerializeField]
        [EasyEditor.Inspector(order = 200)]
        protected bool playOnAwake;
        [SerializeField]
        [EasyEditor.Inspector(order = 201)]
        public bool warnOnOverlap = false;
        [SerializeField]
        [EasyEditor.Inspector(order = 202)]
        [EasyEditor.Visibility("loop", true)]
        [EasyEditor.EndHorizontal]
        protected LoopType loopType;
        protected Tweener currentTweener;
        public abstract void SkipTo(bool end);
        public virtual void Play(bool forward, TweenCallback onComplete = null, bool enforceStart = true)
        {
            if (currentTweener != null)
            {
                if (delay > 0f)
                {
                    currentTweener.SetDelay(delay);
                }
                if (loop)
                {
                    // A count of -1 loops forever, so the tween never completes and IsPlaying
                    // stays true until Kill.
                    currentTweener.SetLoops(-1, loopType);
                }
                Tweener startedTweener = currentTweener;
                Action modifiedOnComplete = () =>
                {
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                    // The field is cleared only if no newer tween has replaced it, e.g. when
                    // onComplete itself calls Play again.
                    if (currentTweener == startedTweener)
                    {
                        currentTweener = null;
                    }
                };
                currentTweener.OnComplete(() =>
                {
                    modifiedOnComplete();
                });
            }
        }
        protected virtual void Start()
        {
            // Plays forward from Start rather than Awake.
            if (playOnAwake)
            {
                Play(true, null);
            }
        }
        public virtual bool IsPlaying()
        {
            return currentTweener != null;
        }
        public virtual void Kill(bool GoToEnd)
        {
            if (currentTweener != null)
            {
                // Killing without completing skips the OnComplete callback, so onComplete is not
                // invoked.
                currentTweener.Kill(false);
            }
            currentTweener = null;
            if (GoToEnd)
            {
                SkipTo(true);
            }
        }
    }
}
