using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by TimeStampClickHandler when a scrub drag on the timeline ends. This event carries no
  /// data.
  /// </summary>
  public class UIEvent_ScrubDragEnded : BaseEvent
  {
    public UIEvent_ScrubDragEnded()
    {

    }
  }
}
