using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the EULA menu to close. This event carries no data.
  /// </summary>
  public class UIEvent_DismissEULA : BaseEvent
  {
    public UIEvent_DismissEULA()
    {

    }
  }
}
