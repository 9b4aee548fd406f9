/*
 * Tracks whether the pointer is over this UI element through pointer enter and exit callbacks, and
 * MouseInUI exposes that flag. It can also register with UIInteractionPermissionBroker as a drag
 * blocker, a scroll blocker or both. Deregistration on destroy runs whether or not either flag was
 * set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace JalveVio.Ixdevia.UI
{
    public class MouseInUIDetector : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public bool blockDrag;
        public bool blockScroll;
        Selectable selectable;

        bool mouseIn;

        void Start()
        {
            if (blockDrag)
            {
                UIInteractionPermissionBroker.instance.RegisterDragBlocker(this);
            }
            if (blockScroll)
            {
                UIInteractionPermissionBroker.instance.RegisterScrollBlocker(this);
            }
            
            selectable = gameObject.GetComponent<Selectable>();
        }

        private void OnDestroy()
        {
            if (UIInteractionPermissionBroker.instance != null)
            {
                UIInteractionPermissionBroker.instance.Deregister(this);
            }
        }

        /// <summary>
        /// Once the flag is cleared here for a non-interactable selectable or an inactive object,
        /// it stays false until the next pointer enter, even if the element becomes usable again
        /// while the pointer is still over it.
        /// </summary>
        public bool MouseInUI()
        {
            if (mouseIn && selectable != null && !selectable.interactable)
            {
                mouseIn = false;
            }

            if (mouseIn && !gameObject.activeInHierarchy)
            {
                mouseIn = false;
            }

            return mouseIn;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            mouseIn = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            mouseIn = false;
        }
    }
}
