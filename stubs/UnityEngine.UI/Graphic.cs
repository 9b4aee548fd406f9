// Stand-in for Unity's Graphic and MaskableGraphic (UnityEngine.UI): colour holder with the mesh hooks subclasses override.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static Texture2D s_White;

        protected Color m_Color = Color.white;
        private bool m_RaycastTarget = true;

        /// <summary>The plain white texture a graphic without a texture draws with.</summary>
        protected static Texture2D s_WhiteTexture
        {
            get
            {
                if (s_White == null)
                {
                    s_White = new Texture2D(4, 4);
                }
                return s_White;
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color != value)
                {
                    m_Color = value;
                    // Marks nothing dirty in this stub; in Unity this queues the graphic for a
                    // mesh rebuild.
                    SetVerticesDirty();
                }
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public virtual Texture mainTexture
        {
            get { return s_WhiteTexture; }
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            // Only clears the helper here; Unity's base method fills the rect with one quad in the
            // graphic's colour.
            vh.Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
