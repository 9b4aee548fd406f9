using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by PartSpawner after it spawned parts. This event carries no data.
  /// </summary>
  public class UIEvent_EndSpawnPart : BaseEvent
  {
    public UIEvent_EndSpawnPart()
    {

    }
  }
}
