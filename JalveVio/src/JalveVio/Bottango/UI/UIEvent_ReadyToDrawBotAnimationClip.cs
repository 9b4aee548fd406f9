using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by UIEventsDispatcher_Animate when the selected clip can be drawn. This event carries no
  /// data.
  /// </summary>
  public class UIEvent_ReadyToDrawBotAnimationClip : BaseEvent
  {
    public UIEvent_ReadyToDrawBotAnimationClip()
    {

    }
  }
}
