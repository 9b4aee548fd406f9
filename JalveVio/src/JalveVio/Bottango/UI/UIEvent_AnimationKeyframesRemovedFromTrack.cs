using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries a track and the keyframes just removed from it.
  /// </summary>
  public class UIEvent_AnimationKeyframesRemovedFromTrack : BaseEvent
  {
    public BotAnimationTrack animationTrack { get; }
    public List<BotKeyframe> keyframesRemoved { get; }

    public UIEvent_AnimationKeyframesRemovedFromTrack(BotAnimationTrack animationTrack, List<BotKeyframe> keyframesRemoved)
    {
      this.animationTrack = animationTrack;
      this.keyframesRemoved = keyframesRemoved;
    }
  }
}
