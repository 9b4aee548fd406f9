/*
 * A UI graphic that draws its rect as one textured quad. Assigning a new texture marks both
 * vertices and material dirty so Unity rebuilds them. A null texture falls back to the default
 * white texture, and OnPopulateMesh emits four corners with UVs from 0 to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMeshTest : MaskableGraphic
{
    [SerializeField]
    Texture m_Texture;
    public Texture texture
    {
        get
        {
            return m_Texture;
        }
        set
        {
            // Returning on an unchanged value avoids a needless mesh and material rebuild.
            if (m_Texture == value)
                return;
            m_Texture = value;
            SetVerticesDirty();
            SetMaterialDirty();
        }
    }

    public override Texture mainTexture
    {
        get
        {
            return m_Texture == null ? s_WhiteTexture : m_Texture;
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        // The corners span from the local origin, which is the pivot, to (width, height). The
        // quad's lower-left corner therefore sits on the pivot rather than on the rect's corner.
        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;

        // Vertex colours are fixed white instead of coming from the Graphic's color property.
        UIVertex bl = new UIVertex()
        {
            color = Color.white,
            position = Vector2.zero,
            uv0 = Vector2.zero
        };
        vh.AddVert(bl);

        UIVertex br = new UIVertex()
        {
            color = Color.white,
            position = new Vector3(width, 0, 0),
            uv0 = new Vector3(1f, 0, 0)
        };
        vh.AddVert(br);

        UIVertex tr = new UIVertex()
        {
            color = Color.white,
            position = new Vector3(width, height, 0),
            uv0 = new Vector3(1f, 1f, 0)
        };
        vh.AddVert(tr);

        UIVertex tl = new UIVertex()
        {
            color = Color.white,
            position = new Vector3(0, height, 0),
            uv0 = new Vector3(0, 1f, 0)
        };
        vh.AddVert(tl);

        // The vertex indices are 0 bottom-left, 1 bottom-right, 2 top-right and 3 top-left. These
        // two triangles share the 0–2 diagonal and together cover the rectangle.
        vh.AddTriangle(3, 2, 0);
        vh.AddTriangle(0, 1, 2);
    }
}
