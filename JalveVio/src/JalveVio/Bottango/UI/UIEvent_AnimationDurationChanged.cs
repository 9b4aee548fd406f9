using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent when the selected clip's duration changes, so the timeline redraws. This event carries no
  /// data.
  /// </summary>
  public class UIEvent_AnimationDurationChanged : BaseEvent
  {
    public UIEvent_AnimationDurationChanged()
    {

    }
  }
}
