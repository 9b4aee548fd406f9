using System;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Begins a serial port indication; onIndication receives the name of the port picked.
  /// </summary>
  public class UIEvent_PortIndicationBegun : BaseEvent
  {
    public Action<string> onIndication { get; }

    public UIEvent_PortIndicationBegun(Action<string> onIndication)
    {
      this.onIndication = onIndication;
    }
  }
}
