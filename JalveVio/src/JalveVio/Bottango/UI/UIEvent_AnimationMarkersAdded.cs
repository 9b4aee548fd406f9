using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the animation markers just added.
  /// </summary>
  public class UIEvent_AnimationMarkersAdded : BaseEvent
  {
    public List<AnimationMarker> markers { get; }

    public UIEvent_AnimationMarkersAdded(List<AnimationMarker> markers)
    {
      this.markers = markers;
    }
  }
}
