using BotTangoSerial;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries a serial controller just created and its metadata.
  /// </summary>
  public class UIEvent_ControllerCreated : BaseEvent
  {
    public SerialController controller { get; }
    public SerialControllerMetaData metaData { get; }

    public UIEvent_ControllerCreated(SerialController controller, SerialControllerMetaData metaData)
    {
      this.controller = controller;
      this.metaData = metaData;
    }
  }
}
