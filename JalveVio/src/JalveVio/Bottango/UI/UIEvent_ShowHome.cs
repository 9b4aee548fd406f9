using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the home menu to open. This event carries no data.
  /// </summary>
  public class UIEvent_ShowHome : BaseEvent
  {
    public UIEvent_ShowHome()
    {

    }
  }
}
