// Stand-in for Unity's ScrollRect (UnityEngine.UI): scroll position holder; wheel events move it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public float scrollSensitivity = 1f;

        /// <summary>0..1 on each axis: x 0 is the left edge, y 0 the bottom edge.</summary>
        public Vector2 normalizedPosition { get; set; }

        /// <summary>Wheel movement scrolls the content by scrollDelta * scrollSensitivity canvas units.</summary>
        public virtual void OnScroll(PointerEventData data)
        {
            Vector2 delta = data.scrollDelta * scrollSensitivity;
            Vector2 hidden = HiddenSize();
            Vector2 pos = normalizedPosition;
            if (horizontal && hidden.x > 0f)
            {
                pos.x = Mathf.Clamp01(pos.x - delta.x / hidden.x);
            }
            if (vertical && hidden.y > 0f)
            {
                pos.y = Mathf.Clamp01(pos.y + delta.y / hidden.y);
            }
            normalizedPosition = pos;
        }

        /// <summary>How much larger the content is than the viewport, per axis.</summary>
        private Vector2 HiddenSize()
        {
            if (content == null)
            {
                return Vector2.zero;
            }
            RectTransform view = viewport != null ? viewport : transform as RectTransform;
            Vector2 viewSize = view != null ? view.rect.size : Vector2.zero;
            return content.rect.size - viewSize;
        }
    }
}
