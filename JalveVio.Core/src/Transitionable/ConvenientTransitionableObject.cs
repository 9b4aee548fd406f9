/*
 * A concrete transition that completes synchronously. Each shorter Show, Hide and TransitionTo
 * overload forwards with animated set to true and a null callback. The three-argument forms ignore
 * animated and run the callback before returning. isShown and ignoreNextSetInactive are the only
 * state they share.
 */
using System;

namespace JalveVio.Core.Transitionable
{
    /// <summary>
    /// Transitionable whose short overloads forward to the three-argument forms. On its own it
    /// transitions at once: Show activates the object, Hide deactivates it (unless
    /// IgnoreNextSetInactive was called), and named states only call back.
    /// </summary>
    public class ConvenientTransitionableObject : TransitionableObject
    {
        protected bool isShown;
        /// <summary>
        /// One-shot flag set by IgnoreNextSetInactive. The next Hide clears it, so only that one
        /// hide skips deactivation.
        /// </summary>
        protected bool ignoreNextSetInactive;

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
            gameObject.SetActive(true);
            isShown = true;
            if (onComplete != null)
            {
                onComplete();
            }
        }

        public override void Hide(bool animated, Action onComplete)
        {
            // isShown follows the last Show or Hide call, not the GameObject's active state. After
            // a hide that skipped SetActive(false), IsShown returns false while the object stays
            // active.
            isShown = false;
            if (ignoreNextSetInactive)
            {
                ignoreNextSetInactive = false;
            }
            else
            {
                gameObject.SetActive(false);
            }
            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// The state name and animated flag are not used, but the callback still runs so callers
        /// waiting for completion carry on.
        /// </summary>
        public override void TransitionTo(string state, bool animated, Action onComplete)
        {
            if (onComplete != null)
            {
                onComplete();
            }
        }

        public override bool IsShown()
        {
            return isShown;
        }

        public override void IgnoreNextSetInactive()
        {
            ignoreNextSetInactive = true;
        }
    }
}
