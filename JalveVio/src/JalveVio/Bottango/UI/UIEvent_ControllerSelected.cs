using BotTangoSerial;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the serial controller just selected in the hardware menu.
  /// </summary>
  public class UIEvent_ControllerSelected : BaseEvent
  {
    public SerialController controller { get; }

    public UIEvent_ControllerSelected(SerialController controller)
    {
      this.controller = controller;
    }
  }
}
