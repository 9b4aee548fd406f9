using UnityEngine;

namespace JalveVio.Core.CoreAnimation
{
    /// <summary>
    /// Told by AnimationEventSender when the tracked Animation raises a named animation event.
    /// </summary>
    public interface IAnimationEventResponder_Event
    {
        void OnAnimationEvent(Animation anim, string clip, string animationEvent);
    }
}
