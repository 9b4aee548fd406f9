using UnityEngine;

namespace JalveVio.Core.CoreAnimation
{
    /// <summary>
    /// Told by AnimationEventSender when the tracked Animation starts playing.
    /// </summary>
    public interface IAnimationEventResponder_Started
    {
        void OnAnimationStarted(Animation anim, string clip);
    }
}
