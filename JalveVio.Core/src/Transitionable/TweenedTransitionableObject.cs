/*
 * Shows, hides and switches named states of a GameObject by playing groups of DirtyCoreTweener
 * components. Show plays introTweeners forward. Hide either plays them backward or plays
 * outroTweeners, then deactivates the object when the tweener at outroOnCompleteIndex finishes.
 * TransitionTo plays the list mapped to a state name. Each path first looks for a running tweener
 * through GetPlayingTween and kills it at its end state; isShown, ignoreNextSetInactive and
 * outroIsPlaying are shared between the paths.
 */
using System;
using UnityEngine;
using JalveVio.Core.CoreAnimation;
using System.Collections.Generic;

namespace JalveVio.Core.Transitionable
{
    public class TweenedTransitionableObject : ConvenientTransitionableObject
    {
        [EasyEditor.Inspector(group = "Base Tweens", order = 5)]
        [SerializeField]
        DirtyCoreTweener[] introTweeners;
        /// <summary>
        /// Used for hiding only when outroIsReverseIntro is false; otherwise the intro list is
        /// replayed backward.
        /// </summary>
        [EasyEditor.Inspector(group = "Base Tweens", order = 20)]
        [EasyEditor.Visibility("outroIsReverseIntro", false)]
        [SerializeField]
        DirtyCoreTweener[] outroTweeners;
        [EasyEditor.BeginHorizontal]
        [SerializeField]
        bool outroIsReverseIntro;
        /// <summary>
        /// Index of the one tweener whose completion deactivates the object and calls Hide's
        /// onComplete; if it falls outside the chosen list, no tweener carries that callback, so
        /// the object stays active and onComplete never runs.
        /// </summary>
        [EasyEditor.EndHorizontal]
        [SerializeField]
        int outroOnCompleteIndex;
        [EasyEditor.Inspector(group = "Other Events", foldable = true)]
        [SerializeField]
        List<string> otherEventNames;
        [SerializeField]
        List<TweenerListWrapper> eventTweeners;
        /// <summary>
        /// Set at the start of Hide; TransitionTo reads it only for its overlap warning.
        /// </summary>
        bool outroIsPlaying = false;

        #region Public Methods
        /// <summary>
        /// These overloads default to animated playback with no callback.
        /// </summary>
        public override void Show()
        {
            Show(true, null);
        }
        public override void Show(bool animated)
        {
            Show(animated, null);
        }
        public override void Hide()
        {
            Hide(true, null);
        }
        public override void Hide(bool animated)
        {
            Hide(animated, null);
        }
        public override void TransitionTo(string state)
        {
            TransitionTo(state, true, null);
        }
        public override void TransitionTo(string state, bool animated)
        {
            TransitionTo(state, animated, null);
        }
        public override void Show(bool animated, Action onComplete)
        {
            // Only the first running tweener found is killed, and Kill(true) leaves it at its end
            // values before the intro snaps to its own start.
            if (AnyTweenIsPlaying() != TweenInProgress.None)
            {
                if (GetPlayingTween().warnOnOverlap)
                {
                    // Each call to AnyTweenIsPlaying in these messages scans all lists again.
                    Debug.LogWarning("Attempting to show " + gameObject.name + " while another transition was playing: " + AnyTweenIsPlaying());
                    if (AnyTweenIsPlaying() == TweenInProgress.EventTween)
                    {
                        Debug.LogWarning("State in progress: " + EventTweenInProgress());
                    }
                }
                GetPlayingTween().Kill(true);
            }
            // Activated before the tweens start, so the object is live during the intro.
            gameObject.SetActive(true);
            // isShown flips immediately, before any intro finishes.
            isShown = true;
            if (animated && introTweeners.Length > 0)
            {
                for (int i = 0; i < introTweeners.Length; i++)
                {
                    // Each intro tweener gets the callback, so with three intro tweeners
                    // onComplete runs three times, once per completion.
                    introTweeners[i].Play(true, () =>
                    {
                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    }, true);
                }
            }
            else
            {
                // SkipTo(true) puts each intro tweener at its shown end state.
                for (int i = 0; i < introTweeners.Length; i++)
                {
                    introTweeners[i].SkipTo(true);
                }
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        public override void Hide(bool animated, Action onComplete)
        {
            outroIsPlaying = true;
            if (AnyTweenIsPlaying() != TweenInProgress.None)
            {
                if (GetPlayingTween().warnOnOverlap)
                {
                    Debug.LogWarning("Attempting to hide " + gameObject.name + " while another transition was playing: " + AnyTweenIsPlaying());
                    if (AnyTweenIsPlaying() == TweenInProgress.EventTween)
                    {
                        Debug.LogWarning("State in progress: " + EventTweenInProgress());
                    }
                    if (outroIsReverseIntro)
                    {
                        Debug.LogWarning("Playing intro as an outro");
                    }
                }
                outroIsPlaying = false;
                // Killing at the end state means an interrupted intro lands fully shown before the
                // outro starts from there.
                GetPlayingTween().Kill(true);
            }
            // isShown goes false at once; the GameObject stays active until the outro completes or
            // the instant path below runs.
            isShown = false;

            // Animating requires that the list Hide will actually use is non-empty; an empty list
            // falls through to the instant path.
            if (animated && ((outroIsReverseIntro && introTweeners.Length > 0) || (!outroIsReverseIntro && outroTweeners.Length > 0)))
            {
                if (outroIsReverseIntro)
                {
                    for (int i = 0; i < introTweeners.Length; i++)
                    {
                        if (i == outroOnCompleteIndex)
                        {
                            // Played backward from the current values (enforceStart false); on
                            // completion the callback runs before the object is deactivated.
                            introTweeners[i].Play(false, () =>
                            {
                                outroIsPlaying = false;
                                if (onComplete != null)
                                {
                                    onComplete();
                                }
                                // ignoreNextSetInactive skips one deactivation and is then reset.
                                if (ignoreNextSetInactive)
                                {
                                    ignoreNextSetInactive = false;
                                }
                                else
                                {
                                    gameObject.SetActive(false);
                                }
                            }, false);
                        }
                        else
                        {
                            introTweeners[i].Play(false, null, false);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < outroTweeners.Length; i++)
                    {
                        if (i == outroOnCompleteIndex)
                        {
                            // In this branch the object is deactivated first and onComplete runs
                            // after, the reverse of the intro-as-outro order.
                            outroTweeners[i].Play(true, () =>
                            {
                                if (ignoreNextSetInactive)
                                {
                                    ignoreNextSetInactive = false;
                                }
                                else
                                {
                                    gameObject.SetActive(false);
                                }
                                outroIsPlaying = false;
                                if (onComplete != null)
                                {
                                    onComplete();
                                }
                            }, false);
                        }
                        else
                        {
                            outroTweeners[i].Play(true, null, false);
                        }
                    }
                }
            }
            else
            {
                // Without animation, a reversed intro snaps to its start values while a separate
                // outro snaps to its end values.
                if (outroIsReverseIntro)
                {
                    for (int i = 0; i < introTweeners.Length; i++)
                    {
                        introTweeners[i].SkipTo(false);
                    }
                }
                else
                {
                    for (int i = 0; i < outroTweeners.Length; i++)
                    {
                        outroTweeners[i].SkipTo(true);
                    }
                }
                if (!ignoreNextSetInactive)
                {
                    gameObject.SetActive(false);
                }
                else
                {
                    ignoreNextSetInactive = false;
                }
                outroIsPlaying = false;
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        public override void TransitionTo(string state, bool animated, Action onComplete)
        {
            if (AnyTweenIsPlaying() != TweenInProgress.None)
            {
                if (GetPlayingTween().warnOnOverlap)
                {
                    Debug.LogWarning("Attempting to transition " + gameObject.name + " to state " + state + " while another transition was playing: " + AnyTweenIsPlaying());
                    if (AnyTweenIsPlaying() == TweenInProgress.EventTween)
                    {
                        Debug.LogWarning("State in progress: " + EventTweenInProgress());
                    }
                    if (outroIsReverseIntro && outroIsPlaying)
                    {
                        Debug.LogWarning("Playing intro as an outro");
                    }
                }
                GetPlayingTween().Kill(true);
            }
            // An unknown state gives -1: nothing is played and onComplete is not called, though a
            // running tweener was already killed above.
            int eventNameIndex = otherEventNames.IndexOf(state);
            if (eventNameIndex > -1)
            {
                List<DirtyCoreTweener> tweeners = eventTweeners[eventNameIndex].tweeners;
                if (!animated)
                {
                    // Without animation each tweener jumps to its end values and onComplete runs
                    // once.
                    for (int i = 0; i < tweeners.Count; i++)
                    {
                        tweeners[i].SkipTo(true);
                    }
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                }
                else
                {
                    for (int i = 0; i < tweeners.Count; i++)
                    {
                        // Plays forward from the current values with enforceStart false;
                        // onComplete runs once per tweener in the list.
                        tweeners[i].Play(true, () =>
                        {
                            if (onComplete != null)
                            {
                                onComplete();
                            }
                        }, false);
                    }
                }
            }
        }

        public override bool IsShown()
        {
            return isShown;
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Classifies the tweener that GetPlayingTween returns by the list that holds it, checking
        /// intro, outro, then event lists, so a tweener placed in more than one list is reported by
        /// its first match.
        /// </summary>
        protected TweenInProgress AnyTweenIsPlaying()
        {
            DirtyCoreTweener playingTween = GetPlayingTween();
            if (playingTween != null)
            {
                for (int i = 0; i < introTweeners.Length; i++)
                {
                    if (introTweeners[i] != null)
                    {
                        if (introTweeners[i] == playingTween)
                        {
                            return TweenInProgress.Intro;
                        }
                    }
                }
                for (int i = 0; i < outroTweeners.Length; i++)
                {
                    if (outroTweeners[i] != null)
                    {
                        if (outroTweeners[i] == playingTween)
                        {
                            return TweenInProgress.Outro;
                        }
                    }
                }
                for (int i = 0; i < eventTweeners.Count; i++)
                {
                    var tweeners = eventTweeners[i].tweeners;
                    for (int j = 0; j < tweeners.Count; j++)
                    {
                        if (tweeners[j] != null)
                        {
                            if (tweeners[j] == playingTween)
                            {
                                return TweenInProgress.EventTween;
                            }
                        }
                    }
                }
            }
            return TweenInProgress.None;
        }
        protected DirtyCoreTweener GetPlayingTween()
        {
            // Search order is intro, outro, then each event list; the first tweener whose
            // IsPlaying is true wins and null entries are skipped. A looping tweener counts as
            // playing until it is killed.
            for (int i = 0; i < introTweeners.Length; i++)
            {
                if (introTweeners[i] != null)
                {
                    if (introTweeners[i].IsPlaying())
                    {
                        return introTweeners[i];
                    }
                }
            }
            for (int i = 0; i < outroTweeners.Length; i++)
            {
                if (outroTweeners[i] != null)
                {
                    if (outroTweeners[i].IsPlaying())
                    {
                        return outroTweeners[i];
                    }
                }
            }
            for (int i = 0; i < eventTweeners.Count; i++)
            {
                var tweeners = eventTweeners[i].tweeners;
                for (int j = 0; j < tweeners.Count; j++)
                {
                    if (tweeners[j] != null)
                    {
                        if (tweeners[j].IsPlaying())
                        {
                            return tweeners[j];
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the state name whose tweener list holds a running tweener, or string.Empty when
        /// none does.
        /// </summary>
        protected string EventTweenInProgress()
        {
            for (int i = 0; i < eventTweeners.Count; i++)
            {
                var tweeners = eventTweeners[i].tweeners;
                for (int j = 0; j < tweeners.Count; j++)
                {
                    if (tweeners[j] != null)
                    {
                        if (tweeners[j].IsPlaying())
                        {
                            return otherEventNames[i];
                        }
                    }
                }
            }
            return string.Empty;
        }
        #endregion
        #region Nested Classes
        /// <summary>
        /// Unity's serializer does not handle a list of lists directly, so each inner list is
        /// wrapped in a serializable class.
        /// </summary>
        [Serializable]
        public class TweenerListWrapper
        {
            public List<DirtyCoreTweener> tweeners;
        }
        /// <summary>
        /// The group a running tweener belongs to, as reported by AnyTweenIsPlaying.
        /// </summary>
        protected enum TweenInProgress
        {
            None,
            Intro,
            Outro,
            EventTween
        }
        #endregion
    }
}
