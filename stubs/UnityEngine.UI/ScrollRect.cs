// Stand-in for Unity's ScrollRect (UnityEngine.UI): scroll position holder; no wheel exists here, so nothing scrolls it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public RectTransform content;
        public RectTransform viewport;

        /// <summary>0..1 on each axis: x 0 is the left edge, y 0 the bottom edge.</summary>
        public Vector2 normalizedPosition { get; set; }

        public virtual void OnScroll(PointerEventData data)
        {
        }
    }
}
