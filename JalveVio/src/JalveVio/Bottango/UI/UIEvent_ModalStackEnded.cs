using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent when the last open modal menu closes. This event carries no data.
  /// </summary>
  public class UIEvent_ModalStackEnded : BaseEvent
  {
    public UIEvent_ModalStackEnded()
    {

    }
  }
}
