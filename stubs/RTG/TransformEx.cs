// Stand-in for RTG's Transform extension MoveAsIfScaled.
using UnityEngine;

namespace RTG
{
    public static class TransformEx
    {
        /// <summary>Moves the position as a scale about pivot would, leaving localScale alone.</summary>
        public static void MoveAsIfScaled(this Transform transform, Vector3 scaleFactor, Vector3 pivot)
        {
            transform.position = pivot + Vector3.Scale(transform.position - pivot, scaleFactor);
        }
    }
}
