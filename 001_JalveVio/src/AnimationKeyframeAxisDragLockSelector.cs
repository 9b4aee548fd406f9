using UnityEngine;

/// <summary>
/// Graph-view control for locking keyframe drags to one axis. No drag handler reads a lock, so
/// configuring it has nothing to set up.
/// </summary>
public class AnimationKeyframeAxisDragLockSelector : MonoBehaviour
{
    public void Configure()
    {
    }
}
