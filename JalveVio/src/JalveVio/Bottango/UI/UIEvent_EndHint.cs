using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the hint panel to close. This event carries no data.
  /// </summary>
  public class UIEvent_EndHint : BaseEvent
  {
    public UIEvent_EndHint()
    {

    }
  }
}
