using BotTangoSerial;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries a serial controller and its new name.
  /// </summary>
  public class UIEvent_ControllerNameChanged : BaseEvent
  {
    public SerialController controller { get; }
    public string Name { get; }

    public UIEvent_ControllerNameChanged(SerialController controller, string Name)
    {
      this.controller = controller;
      this.Name = Name;
    }
  }
}
