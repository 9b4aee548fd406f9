using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by CustomModelLoader when all queued models have loaded. This event carries no data.
  /// </summary>
  public class UIEvent_CustomModelLoadEnded : BaseEvent
  {
    public UIEvent_CustomModelLoadEnded()
    {

    }
  }
}
