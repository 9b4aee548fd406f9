using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationCopyPaste after keyframes were pasted. This event carries no data.
  /// </summary>
  public class UIEvent_KeyframesPasted : BaseEvent
  {
    public UIEvent_KeyframesPasted()
    {

    }
  }
}
