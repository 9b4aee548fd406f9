using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// The per-mode behaviour of the app. EventsDispatcherManager activates the dispatcher of the
    /// mode being entered and deactivates the one of the mode being left. A dispatcher receives
    /// events from Awake to OnDestroy, whether its mode is active or not.
    /// </summary>
    public class UIEventsDispatcher : MonoBehaviour, IEventResponder
    {
        protected virtual void Awake()
        {
            EventsManager.Instance.RegisterResponder(this);
        }

        protected virtual void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        /// <summary>
        /// Called when this dispatcher's mode is entered.
        /// </summary>
        public virtual void SetThisDispatcherActive()
        {
        }

        /// <summary>
        /// Called when this dispatcher's mode is left.
        /// </summary>
        public virtual void SetThisDispatcherInactive()
        {
        }

        public virtual void HandleEvent(BaseEvent baseEvent)
        {
        }
    }
}
