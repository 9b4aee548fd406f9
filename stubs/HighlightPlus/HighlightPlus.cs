// Stand-in for HighlightPlus (selection outline effect): a plain holder of the values set on it.
using UnityEngine;

namespace HighlightPlus
{
    public enum QualityLevel
    {
        Fastest = 0,
        High,
        Highest
    }

    public enum SeeThroughMode
    {
        WhenHighlighted = 0,
        AlwaysWhenOccluded,
        Never
    }

    public enum Visibility
    {
        Normal = 0,
        AlwaysOnTop
    }

    public class HighlightProfile
    {
    }

    public class HighlightEffect : MonoBehaviour
    {
        public HighlightProfile profile;
        public bool highlighted;
        public Color outlineColor = Color.black;
        public bool outlineIndependent;
        public Visibility outlineVisibility;
        public QualityLevel outlineQuality = QualityLevel.High;
        public SeeThroughMode seeThrough = SeeThroughMode.Never;
        public Color seeThroughTintColor = Color.red;
        public float overlay;

        public MeshRenderer[] Renderers { get; private set; } = new MeshRenderer[0];

        public void SetRenderers(MeshRenderer[] renderers)
        {
            Renderers = renderers ?? new MeshRenderer[0];
        }

        /// <summary>
        /// Both methods below do nothing in this stub and no outline is drawn; HighlightPlus's
        /// versions rebuild and update the effect's materials.
        /// </summary>
        public void Refresh()
        {
        }

        public void UpdateMaterialProperties(bool forceRecreateMaterials = false)
        {
        }
    }
}
