using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The simulated state of one physics chain node (a hinge or slider joint) and what each clip frame
/// of the last simulation captured for it.
/// </summary>
public class PhysicsChainNodeView
{
    /// <summary>
    /// Divergences below these count as fully good when drawn: one degree, or one hundredth of a
    /// unit for position joints.
    /// </summary>
    private const float MIN_ROT_SCALE = 1f;
    private const float MIN_POS_SCALE = 0.01f;

    public class FrameCapture
    {
        /// <summary>
        /// How far the simulated offset diverged from the animated one, in the joint's units.
        /// </summary>
        public float localOffset;
        public float simulatedOffset;
        public float animatedOffset;
    }

    public PhysicsChainNode node;
    public List<FrameCapture> frameCaptures = new List<FrameCapture>();

    /// <summary>
    /// Current simulated offset of the joint and its rate of change, in the joint's units.
    /// </summary>
    public float offset;
    public float velocity;

    public PhysicsChainNodeView(PhysicsChainNode node, float startOffset)
    {
        this.node = node;
        offset = startOffset;
    }

    public float GetMinPosOffset()
    {
        return 0f;
    }

    public float GetMaxPosOffset()
    {
        return Mathf.Max(MIN_POS_SCALE, GetLargestCapture());
    }

    public float GetMinRotOffset()
    {
        return 0f;
    }

    public float GetMaxRotOffset()
    {
        return Mathf.Max(MIN_ROT_SCALE, GetLargestCapture());
    }

    private float GetLargestCapture()
    {
        float largest = 0f;
        foreach (FrameCapture capture in frameCaptures)
        {
            largest = Mathf.Max(largest, capture.localOffset);
        }
        return largest;
    }
}
