/*
 * Holds every registered ScrollListMatcher and, each frame, resizes all of them before scrolling
 * any, then fires OnAllMatchersComplete. ForceReevaluate lets callers run a pass outside Update,
 * optionally only when some matcher still reports pending size or scroll work.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening.Plugins.Core.PathCore;
using UnityEngine.UI;

namespace JalveVio.Ixdevia.UI
{
    public class ScrollListMatcherOrchestrator : MonoBehaviour
    {
        /// <summary>
        /// Set by the most recent Awake; matchers register through it.
        /// </summary>
        public static ScrollListMatcherOrchestrator instance;

        public static System.Action OnAllMatchersComplete = null;

        private List<ScrollListMatcher> allInstances = new List<ScrollListMatcher>();

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// True when no matcher needs a scroll or a resize; an empty list counts as complete.
        /// </summary>
        public bool MatchersComplete
        {
            get
            {
                foreach (ScrollListMatcher matcher in allInstances)
                {
                    if (matcher.ShouldScroll())
                    {
                        return false;
                    }
                    if (matcher.ShouldSize())
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public void Register(ScrollListMatcher scrollListMatcher, bool register)
        {
            // Ignores duplicate registrations and removals of matchers that are not in the list.
            if (register && !allInstances.Contains(scrollListMatcher))
            {
                allInstances.Add(scrollListMatcher);
            }
            if (!register && allInstances.Contains(scrollListMatcher))
            {
                allInstances.Remove(scrollListMatcher);
            }
        }

        void Update()
        {
            Evaluate();
        }

        private void Evaluate()
        {
            foreach (ScrollListMatcher matcher in allInstances)
            {
                matcher.DoSize();
            }

            // Scrolling runs only after every resize, since a normalized position maps onto the
            // content's current size.
            foreach (ScrollListMatcher matcher in allInstances)
            {
                matcher.DoScroll();
            }

            // Invoked after every pass, whether or not any matcher changed anything.
            if (OnAllMatchersComplete != null)
            {
                OnAllMatchersComplete();
            }
        }

        public void ForceReevaluate(bool doCheck)
        {
            if (doCheck)
            {
                if (!MatchersComplete)
                {
                    Evaluate();
                }
            }
            else
            {
                Evaluate();
            }
        }
    }
}
