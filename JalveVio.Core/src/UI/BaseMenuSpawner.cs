using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Clones its menu prefab under itself on Show, configures and shows the clone, and on Hide
    /// destroys the clone once its hide transition completes. A Show asked for during a hide, or
    /// showOnHideComplete set by a subclass, shows a fresh clone after the hide.
    /// </summary>
    public class BaseMenuSpawner : MonoBehaviour, IEventResponder
    {
        [SerializeField]
        protected BaseMenu menuPrefab;

        protected BaseMenu clone;

        protected bool showOnHideComplete;

        private bool hideInProgress;

        /// <summary>
        /// True from Show until the hide transition completes.
        /// </summary>
        public bool IsShown
        {
            get { return clone != null; }
        }

        protected virtual void Awake()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, true);
            }
        }

        protected virtual void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public virtual void HandleEvent(BaseEvent baseEvent)
        {
        }

        public BaseMenu GetClone()
        {
            return clone;
        }

        public virtual void Show(bool animated = true)
        {
            if (hideInProgress)
            {
                showOnHideComplete = true;
                return;
            }
            if (clone != null)
            {
                return;
            }
            clone = Instantiate(menuPrefab, transform);
            clone.gameObject.SetActive(true);
            clone.Configure();
            clone.Show(animated);
        }

        public virtual void Hide(bool animated = true)
        {
            if (clone == null || hideInProgress)
            {
                return;
            }
            hideInProgress = true;
            BaseMenu hiding = clone;
            hiding.Hide(animated, () =>
            {
                hideInProgress = false;
                Destroy(hiding.gameObject);
                clone = null;
                OnHideComplete();
                if (showOnHideComplete)
                {
                    showOnHideComplete = false;
                    Show();
                }
            });
        }

        protected virtual void OnHideComplete()
        {
        }
    }
}
