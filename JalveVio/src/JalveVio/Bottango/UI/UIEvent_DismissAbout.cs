using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the about menu to close. This event carries no data.
  /// </summary>
  public class UIEvent_DismissAbout : BaseEvent
  {
    public UIEvent_DismissAbout()
    {

    }
  }
}
