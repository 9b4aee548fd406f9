using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Ends a serial port indication begun with UIEvent_PortIndicationBegun. This event carries no
  /// data.
  /// </summary>
  public class UIEvent_PortIndicationEnd : BaseEvent
  {
    public UIEvent_PortIndicationEnd()
    {

    }
  }
}
