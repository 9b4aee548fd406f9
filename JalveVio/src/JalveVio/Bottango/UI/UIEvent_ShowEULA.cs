using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the EULA menu to open. This event carries no data.
  /// </summary>
  public class UIEvent_ShowEULA : BaseEvent
  {
    public UIEvent_ShowEULA()
    {

    }
  }
}
