// Stand-in for Unity's Rect (UnityEngine): 2D rectangle from position and size.
namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 size => new Vector2(width, height);
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 min => new Vector2(xMin, yMin);

        public override string ToString() => "(x:" + x.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)
            + ", y:" + y.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)
            + ", width:" + width.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)
            + ", height:" + height.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + ")";
    }
}
