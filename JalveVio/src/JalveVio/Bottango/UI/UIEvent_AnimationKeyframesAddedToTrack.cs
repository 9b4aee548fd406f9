using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries a track and the keyframes just added to it.
  /// </summary>
  public class UIEvent_AnimationKeyframesAddedToTrack : BaseEvent
  {
    public BotAnimationTrack animationTrack { get; }
    public List<BotKeyframe> keyframesAdded { get; }

    public UIEvent_AnimationKeyframesAddedToTrack(BotAnimationTrack animationTrack, List<BotKeyframe> keyframesAdded)
    {
      this.animationTrack = animationTrack;
      this.keyframesAdded = keyframesAdded;
    }
  }
}
