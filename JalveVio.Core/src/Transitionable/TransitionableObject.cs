using System;
using UnityEngine;

namespace JalveVio.Core.Transitionable
{
    /// <summary>
    /// Show, hide and named-state transitions of a UI object. IgnoreNextSetInactive keeps the
    /// GameObject active through the next hide.
    /// </summary>
    public abstract class TransitionableObject : MonoBehaviour
    {
        public abstract void Show();
        public abstract void Show(bool animated);
        public abstract void Show(bool animated, Action onComplete);
        public abstract void Hide();
        public abstract void Hide(bool animated);
        public abstract void Hide(bool animated, Action onComplete);
        public abstract void TransitionTo(string state);
        public abstract void TransitionTo(string state, bool animated);
        public abstract void TransitionTo(string state, bool animated, Action onComplete);
        public abstract bool IsShown();
        public abstract void IgnoreNextSetInactive();
    }
}
