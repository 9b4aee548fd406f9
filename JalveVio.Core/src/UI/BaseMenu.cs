using System;
using JalveVio.Core.Events;
using JalveVio.Core.Transitionable;
using UnityEngine;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Base of a menu or panel. It receives events from Awake until OnDestroy, and shows and hides
    /// through the TransitionableObject on its GameObject (or at once when there is none).
    /// </summary>
    public abstract class BaseMenu : MonoBehaviour, IEventResponder
    {
        /// <summary>
        /// Set once Configure has run.
        /// </summary>
        protected bool configured;

        protected virtual void Awake()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, true);
            }
        }

        public virtual void Configure()
        {
            configured = true;
        }

        public virtual void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public virtual void HandleEvent(BaseEvent baseEvent)
        {
        }

        public virtual void Show(bool animated)
        {
            TransitionableObject transition = GetComponent<TransitionableObject>();
            if (transition != null)
            {
                transition.Show(animated);
            }
            else
            {
                gameObject.SetActive(true);
            }
        }

        public virtual void Hide(bool animated, Action onComplete)
        {
            TransitionableObject transition = GetComponent<TransitionableObject>();
            if (transition != null)
            {
                transition.Hide(animated, onComplete);
                return;
            }
            gameObject.SetActive(false);
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
