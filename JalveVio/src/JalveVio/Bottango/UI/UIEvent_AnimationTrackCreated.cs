using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the animation track just created.
  /// </summary>
  public class UIEvent_AnimationTrackCreated : BaseEvent
  {
    public BotAnimationTrack animationTrack { get; }

    public UIEvent_AnimationTrackCreated(BotAnimationTrack animationTrack)
    {
      this.animationTrack = animationTrack;
    }
  }
}
