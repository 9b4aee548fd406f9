using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries markers that moved, with their track, or null when they belong to the clip.
  /// </summary>
  public class UIEvent_AnimationMarkersChanged : BaseEvent
  {
    public BotAnimationTrack animationTrack { get; }
    public List<AnimationMarker> markers { get; }

    public UIEvent_AnimationMarkersChanged(BotAnimationTrack animationTrack, List<AnimationMarker> markers)
    {
      this.animationTrack = animationTrack;
      this.markers = markers;
    }
  }
}
