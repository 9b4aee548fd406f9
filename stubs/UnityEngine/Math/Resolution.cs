// Stand-in for Unity's Resolution (UnityEngine): a screen size.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString() => width + " x " + height;
    }
}
