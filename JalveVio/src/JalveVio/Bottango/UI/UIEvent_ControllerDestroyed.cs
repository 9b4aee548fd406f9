using BotTangoSerial;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the serial controller just destroyed.
  /// </summary>
  public class UIEvent_ControllerDestroyed : BaseEvent
  {
    public SerialController controller { get; }

    public UIEvent_ControllerDestroyed(SerialController controller)
    {
      this.controller = controller;
    }
  }
}
