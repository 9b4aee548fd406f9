using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent when the create tab closes. This event carries no data.
  /// </summary>
  public class UIEvent_HideTabCreate : BaseEvent
  {
    public UIEvent_HideTabCreate()
    {

    }
  }
}
