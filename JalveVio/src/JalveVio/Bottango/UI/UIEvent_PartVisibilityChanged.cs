using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent when a part is shown or hidden. This event carries no data.
  /// </summary>
  public class UIEvent_PartVisibilityChanged : BaseEvent
  {
    public UIEvent_PartVisibilityChanged()
    {

    }
  }
}
