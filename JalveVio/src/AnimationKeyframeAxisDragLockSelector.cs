using JalveVio.Core.UI;
using UnityEngine;

/// <summary>
/// Graph-view control for locking keyframe drags on one axis. Its toggles set the locks that
/// KeyframeDragHandler reads: the time (X) toggle keeps the dragged keys' frames (the handler's
/// LockY), the value (Y) toggle keeps their values (its LockX). The handler allows one lock at a
/// time, so turning one on shows the other off.
/// </summary>
public class AnimationKeyframeAxisDragLockSelector : MonoBehaviour
{
    [SerializeField]
    private JalveVioToggle timeLockToggle;
    [SerializeField]
    private JalveVioToggle valueLockToggle;

    public void Configure()
    {
        UpdateToggles();
    }

    public void HandleTimeLockClick(bool on)
    {
        KeyframeDragHandler.Instance.LockY = on;
        UpdateToggles();
    }

    public void HandleValueLockClick(bool on)
    {
        KeyframeDragHandler.Instance.LockX = on;
        UpdateToggles();
    }

    private void UpdateToggles()
    {
        timeLockToggle.SetState(KeyframeDragHandler.Instance.LockY, false);
        valueLockToggle.SetState(KeyframeDragHandler.Instance.LockX, false);
    }
}
