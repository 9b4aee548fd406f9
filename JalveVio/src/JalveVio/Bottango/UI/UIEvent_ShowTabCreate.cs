using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent when the create tab opens. This event carries no data.
  /// </summary>
  public class UIEvent_ShowTabCreate : BaseEvent
  {
    public UIEvent_ShowTabCreate()
    {

    }
  }
}
