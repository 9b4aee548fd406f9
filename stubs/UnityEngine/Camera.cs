// Stand-in for Unity's Camera (UnityEngine): projection settings and a pinhole/orthographic projection between screen and world from the camera's transform and the Screen size.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        /// <summary>
        /// Read-only here and always the screen ratio; Unity's aspect can be set and then stays
        /// fixed until ResetAspect is called.
        /// </summary>
        public float aspect
        {
            get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; }
        }

        // Screen pixel to normalised -1..1 coordinates.
        Vector2 Ndc(Vector3 p)
        {
            // Treats the whole screen as the viewport; Unity maps through the camera's pixelRect.
            return new Vector2(p.x / Math.Max(1, Screen.width) * 2f - 1f, p.y / Math.Max(1, Screen.height) * 2f - 1f);
        }

        float TanHalf
        {
            get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }
        }

        // Camera-space point (z forward) at depth z under the screen position.
        Vector3 LocalAt(Vector3 screen, float z)
        {
            Vector2 n = Ndc(screen);
            if (orthographic)
            {
                return new Vector3(n.x * orthographicSize * aspect, n.y * orthographicSize, z);
            }
            return new Vector3(n.x * TanHalf * aspect * z, n.y * TanHalf * z, z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            Vector3 near = LocalAt(pos, nearClipPlane);
            Vector3 dir = orthographic ? Vector3.forward : near.normalized;
            return new Ray(t.position + t.rotation * near, t.rotation * dir);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float sx;
            float sy;
            if (orthographic)
            {
                sx = local.x / (orthographicSize * aspect);
                sy = local.y / orthographicSize;
            }
            else
            {
                float z = local.z == 0f ? 1e-6f : local.z;
                sx = local.x / (z * TanHalf * aspect);
                sy = local.y / (z * TanHalf);
            }
            return new Vector3((sx + 1f) * 0.5f * Screen.width, (sy + 1f) * 0.5f * Screen.height, local.z);
        }
    }
}
