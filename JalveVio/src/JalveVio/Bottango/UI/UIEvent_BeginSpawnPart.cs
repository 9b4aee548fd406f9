using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by PartSpawner before it spawns parts. This event carries no data.
  /// </summary>
  public class UIEvent_BeginSpawnPart : BaseEvent
  {
    public UIEvent_BeginSpawnPart()
    {

    }
  }
}
