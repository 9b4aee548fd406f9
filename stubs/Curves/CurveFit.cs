// Stand-in for burningmime.curves' CurveFit: least-squares fitting of a chain of cubic Béziers to
// points. Each segment keeps its end points on the data and its end tangents along the data; where
// a point lies farther than maxError from the fitted curve, the range is split at the worst point
// (tangent-continuous there) and both halves are fitted again.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace burningmime.curves
{
    public static class CurveFit
    {
        private const int ReparameterizeIterations = 4;

        /// <summary>
        /// Fits cubic Béziers to the points in order; consecutive segments share end points. Fewer
        /// than two distinct points give no curves.
        /// </summary>
        public static CubicBezier[] Fit(List<Vector2> points, float maxError)
        {
            List<Vector2> pts = new List<Vector2>();
            foreach (Vector2 p in points)
            {
                if (pts.Count == 0 || (p - pts[pts.Count - 1]).sqrMagnitude > 1e-12f)
                {
                    pts.Add(p);
                }
            }
            List<CubicBezier> result = new List<CubicBezier>();
            if (pts.Count < 2)
            {
                return result.ToArray();
            }
            int last = pts.Count - 1;
            Vector2 startTangent = (pts[1] - pts[0]).normalized;
            Vector2 endTangent = (pts[last - 1] - pts[last]).normalized;
            FitRange(pts, 0, last, startTangent, endTangent, Math.Max(maxError, 0f), result);
            return result.ToArray();
        }

        private static void FitRange(List<Vector2> pts, int first, int last, Vector2 tan1, Vector2 tan2, float maxError, List<CubicBezier> result)
        {
            if (last - first == 1)
            {
                float third = (pts[last] - pts[first]).magnitude / 3f;
                result.Add(new CubicBezier(pts[first], pts[first] + tan1 * third, pts[last] + tan2 * third, pts[last]));
                return;
            }

            float[] u = ChordLengthParameters(pts, first, last);
            CubicBezier curve = Generate(pts, first, last, u, tan1, tan2);
            float error = MaxError(pts, first, last, curve, u, out int split);
            if (error <= maxError)
            {
                result.Add(curve);
                return;
            }

            // Close misses are first improved by re-parameterising the points onto the curve.
            if (error <= maxError * 4)
            {
                for (int i = 0; i < ReparameterizeIterations; i++)
                {
                    u = Reparameterize(pts, first, last, u, curve);
                    curve = Generate(pts, first, last, u, tan1, tan2);
                    error = MaxError(pts, first, last, curve, u, out split);
                    if (error <= maxError)
                    {
                        result.Add(curve);
                        return;
                    }
                }
            }

            Vector2 centre = (pts[split - 1] - pts[split + 1]).normalized;
            if (centre.sqrMagnitude < 0.5f)
            {
                centre = (pts[split - 1] - pts[split]).normalized;
            }
            FitRange(pts, first, split, tan1, centre, maxError, result);
            FitRange(pts, split, last, -centre, tan2, maxError, result);
        }

        private static float[] ChordLengthParameters(List<Vector2> pts, int first, int last)
        {
            float[] u = new float[last - first + 1];
            for (int i = first + 1; i <= last; i++)
            {
                u[i - first] = u[i - first - 1] + (pts[i] - pts[i - 1]).magnitude;
            }
            float total = u[u.Length - 1];
            for (int i = 1; i < u.Length; i++)
            {
                u[i] = total > 0 ? u[i] / total : (float)i / (u.Length - 1);
            }
            return u;
        }

        /// <summary>
        /// Least-squares control points for fixed end points and tangent directions: only the two
        /// tangent lengths are solved for.
        /// </summary>
        private static CubicBezier Generate(List<Vector2> pts, int first, int last, float[] u, Vector2 tan1, Vector2 tan2)
        {
            Vector2 p0 = pts[first];
            Vector2 p3 = pts[last];
            double c00 = 0, c01 = 0, c11 = 0, x0 = 0, x1 = 0;
            for (int i = 0; i < u.Length; i++)
            {
                float t = u[i];
                float mt = 1 - t;
                float b0 = mt * mt * mt;
                float b1 = 3 * mt * mt * t;
                float b2 = 3 * mt * t * t;
                float b3 = t * t * t;
                Vector2 a0 = tan1 * b1;
                Vector2 a1 = tan2 * b2;
                c00 += Vector2.Dot(a0, a0);
                c01 += Vector2.Dot(a0, a1);
                c11 += Vector2.Dot(a1, a1);
                Vector2 rest = pts[first + i] - (p0 * (b0 + b1) + p3 * (b2 + b3));
                x0 += Vector2.Dot(a0, rest);
                x1 += Vector2.Dot(a1, rest);
            }
            double det = c00 * c11 - c01 * c01;
            double alpha1 = Math.Abs(det) < 1e-12 ? 0 : (x0 * c11 - x1 * c01) / det;
            double alpha2 = Math.Abs(det) < 1e-12 ? 0 : (c00 * x1 - c01 * x0) / det;

            float segment = (p3 - p0).magnitude;
            float epsilon = 1e-6f * segment;
            if (alpha1 < epsilon || alpha2 < epsilon || double.IsNaN(alpha1) || double.IsNaN(alpha2))
            {
                // No useful solution: fall back to the usual one-third tangent lengths.
                alpha1 = alpha2 = segment / 3f;
            }
            return new CubicBezier(p0, p0 + tan1 * (float)alpha1, p3 + tan2 * (float)alpha2, p3);
        }

        /// <summary>The largest distance from a point to the curve at its parameter, and where.</summary>
        private static float MaxError(List<Vector2> pts, int first, int last, CubicBezier curve, float[] u, out int split)
        {
            float max = 0;
            split = (first + last) / 2;
            for (int i = first + 1; i < last; i++)
            {
                float d = (curve.Sample(u[i - first]) - pts[i]).sqrMagnitude;
                if (d > max)
                {
                    max = d;
                    split = i;
                }
            }
            return (float)Math.Sqrt(max);
        }

        /// <summary>One Newton-Raphson step per point towards its nearest parameter on the curve.</summary>
        private static float[] Reparameterize(List<Vector2> pts, int first, int last, float[] u, CubicBezier curve)
        {
            float[] result = new float[u.Length];
            for (int i = 0; i < u.Length; i++)
            {
                float t = u[i];
                Vector2 diff = curve.Sample(t) - pts[first + i];
                Vector2 d1 = curve.Derivative(t);
                Vector2 d2 = curve.SecondDerivative(t);
                float numerator = Vector2.Dot(diff, d1);
                float denominator = Vector2.Dot(d1, d1) + Vector2.Dot(diff, d2);
                float next = Math.Abs(denominator) < 1e-12f ? t : t - numerator / denominator;
                result[i] = float.IsNaN(next) ? t : Mathf.Clamp01(next);
            }
            result[0] = 0;
            result[result.Length - 1] = 1;
            return result;
        }
    }
}
