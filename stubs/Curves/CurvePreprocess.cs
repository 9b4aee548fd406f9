// Stand-in for burningmime.curves' CurvePreprocess: Ramer-Douglas-Peucker point reduction.
using System.Collections.Generic;
using UnityEngine;

namespace burningmime.curves
{
    public static class CurvePreprocess
    {
        /// <summary>
        /// Keeps the first and last points and every point needed so that no dropped point lies
        /// farther than error from the polyline of the kept ones.
        /// </summary>
        public static List<Vector2> RdpReduce(List<Vector2> points, float error)
        {
            // Unlike burningmime's RdpReduce, which throws ArgumentNullException on null and
            // removes duplicate points first, this stub fails at Count on null input and keeps
            // duplicate points.
            if (points.Count < 3)
            {
                return new List<Vector2>(points);
            }
            bool[] keep = new bool[points.Count];
            keep[0] = true;
            keep[points.Count - 1] = true;
            Stack<(int, int)> ranges = new Stack<(int, int)>();
            ranges.Push((0, points.Count - 1));
            while (ranges.Count > 0)
            {
                (int first, int last) = ranges.Pop();
                float max = 0;
                int index = -1;
                for (int i = first + 1; i < last; i++)
                {
                    float d = DistanceToSegment(points[i], points[first], points[last]);
                    if (d > max)
                    {
                        max = d;
                        index = i;
                    }
                }
                if (index >= 0 && max > error)
                {
                    keep[index] = true;
                    ranges.Push((first, index));
                    ranges.Push((index, last));
                }
            }
            List<Vector2> result = new List<Vector2>();
            for (int i = 0; i < points.Count; i++)
            {
                if (keep[i])
                {
                    result.Add(points[i]);
                }
            }
            return result;
        }

        private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float lengthSq = ab.sqrMagnitude;
            float t = lengthSq > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / lengthSq) : 0;
            return (p - (a + ab * t)).magnitude;
        }
    }
}
