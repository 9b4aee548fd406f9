using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the animation markers just removed.
  /// </summary>
  public class UIEvent_AnimationMarkersRemoved : BaseEvent
  {
    public List<AnimationMarker> markers { get; }

    public UIEvent_AnimationMarkersRemoved(List<AnimationMarker> markers)
    {
      this.markers = markers;
    }
  }
}
