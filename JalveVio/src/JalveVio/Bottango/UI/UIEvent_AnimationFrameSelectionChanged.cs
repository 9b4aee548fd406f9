using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationPlayer after the selected frame changes. This event carries no data.
  /// </summary>
  public class UIEvent_AnimationFrameSelectionChanged : BaseEvent
  {
    public UIEvent_AnimationFrameSelectionChanged()
    {

    }
  }
}
