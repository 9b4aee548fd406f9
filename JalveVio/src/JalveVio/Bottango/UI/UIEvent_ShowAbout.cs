using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the about menu to open. This event carries no data.
  /// </summary>
  public class UIEvent_ShowAbout : BaseEvent
  {
    public UIEvent_ShowAbout()
    {

    }
  }
}
