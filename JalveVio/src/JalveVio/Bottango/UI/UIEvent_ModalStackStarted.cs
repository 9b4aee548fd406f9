using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent when the first modal menu opens. This event carries no data.
  /// </summary>
  public class UIEvent_ModalStackStarted : BaseEvent
  {
    public UIEvent_ModalStackStarted()
    {

    }
  }
}
