// Stand-in for burningmime.curves' CubicBezier: the four control points of one cubic Bézier segment.
using UnityEngine;

namespace burningmime.curves
{
    public struct CubicBezier
    {
        public Vector2 p0;
        public Vector2 p1;
        public Vector2 p2;
        public Vector2 p3;

        public CubicBezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
        {
            this.p0 = p0;
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
        }

        /// <summary>The point at parameter t (0..1).</summary>
        public Vector2 Sample(float t)
        {
            float mt = 1 - t;
            return p0 * (mt * mt * mt) + p1 * (3 * mt * mt * t) + p2 * (3 * mt * t * t) + p3 * (t * t * t);
        }

        /// <summary>The first derivative at t.</summary>
        public Vector2 Derivative(float t)
        {
            float mt = 1 - t;
            return (p1 - p0) * (3 * mt * mt) + (p2 - p1) * (6 * mt * t) + (p3 - p2) * (3 * t * t);
        }

        /// <summary>The second derivative at t.</summary>
        public Vector2 SecondDerivative(float t)
        {
            return (p2 - p1 * 2 + p0) * (6 * (1 - t)) + (p3 - p2 * 2 + p1) * (6 * t);
        }
    }
}
