using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the movement keyframes whose handle type changed.
  /// </summary>
  public class UIEvent_KeyframesHandleTypeChanged : BaseEvent
  {
    public List<MovementKeyframe> keyframes { get; }

    public UIEvent_KeyframesHandleTypeChanged(List<MovementKeyframe> keyframes)
    {
      this.keyframes = keyframes;
    }
  }
}
