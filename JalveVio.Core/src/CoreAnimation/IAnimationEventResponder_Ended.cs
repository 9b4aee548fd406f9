using UnityEngine;

namespace JalveVio.Core.CoreAnimation
{
    /// <summary>
    /// Told by AnimationEventSender when the tracked Animation stops playing.
    /// </summary>
    public interface IAnimationEventResponder_Ended
    {
        void OnAnimationEnded(Animation anim, string clip);
    }
}
