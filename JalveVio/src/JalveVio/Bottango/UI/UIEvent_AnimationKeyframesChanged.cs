using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries a track and keyframes of it that changed. framesChanged is true when keyframes moved
  /// to other frames, false when only their values or handles changed.
  /// </summary>
  public class UIEvent_AnimationKeyframesChanged : BaseEvent
  {
    public BotAnimationTrack animationTrack { get; }
    public List<BotKeyframe> keyframes { get; }
    public bool framesChanged { get; }

    public UIEvent_AnimationKeyframesChanged(BotAnimationTrack animationTrack, List<BotKeyframe> keyframes, bool framesChanged = false)
    {
      this.animationTrack = animationTrack;
      this.keyframes = keyframes;
      this.framesChanged = framesChanged;
    }

    /// <summary>
    /// A single keyframe, reported with the track it belongs to.
    /// </summary>
    public UIEvent_AnimationKeyframesChanged(BotKeyframe keyframe, bool framesChanged = false)
      : this(keyframe.animationTrack, new List<BotKeyframe>() { keyframe }, framesChanged)
    {

    }
  }
}
