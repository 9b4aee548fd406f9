/*
 * Passes mouse wheel events received by this element on to the nearest ScrollRect on itself or a
 * parent, so scrolling over the element still moves the list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace JalveVio.Ixdevia.UI
{
    public class MouseWheelScrollListPasser : MonoBehaviour, IScrollHandler
    {
        private ScrollRect scrollRect;
        /// <summary>
        /// Set after the first lookup, so a missing ScrollRect is searched for only once; a
        /// ScrollRect destroyed later is not looked up again.
        /// </summary>
        bool didSearch = false;
        public void OnScroll(PointerEventData eventData)
        {
            if (scrollRect == null && !didSearch)
            {
                didSearch = true;
                scrollRect = GetComponentInParent<ScrollRect>();
            }

            if (scrollRect != null)
            {
                scrollRect.OnScroll(eventData);
            }
        }
    }
}
