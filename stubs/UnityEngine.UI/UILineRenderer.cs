// Stand-in for UI Extensions' UILineRenderer (UnityEngine.UI.Extensions), with this project's slope fields: a line point holder.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        private Vector2[] m_Points = new Vector2[0];

        public int BezierSegmentsPerCurve = 10;
        public float maxValidSlope;
        public bool invalidIfGreaterThanSlope;
        public Vector2 yMinMax;

        public Vector2[] Points
        {
            get { return m_Points; }
            set
            {
                m_Points = value;
                SetVerticesDirty();
            }
        }
    }
}
