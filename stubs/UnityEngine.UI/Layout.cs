// Stand-in for Unity's LayoutElement, LayoutRebuilder, CanvasScaler and GraphicRaycaster (UnityEngine.UI): layout value holders.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public virtual float minHeight { get; set; } = -1f;
        public virtual float preferredWidth { get; set; } = -1f;
        public virtual float preferredHeight { get; set; } = -1f;
        public virtual float flexibleHeight { get; set; } = -1f;
    }

    public static class LayoutRebuilder
    {
        /// <summary>No layout groups run here, so sizes are already what code set.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        protected float m_ScaleFactor = 1f;

        /// <summary>Canvas units to screen pixels.</summary>
        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = Mathf.Max(0.01f, value); }
        }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
