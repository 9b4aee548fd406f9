using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by UIEventsDispatcher_Animate before a clip is drawn, so views clear their old content.
  /// This event carries no data.
  /// </summary>
  public class UIEvent_ResetForAnimationClip : BaseEvent
  {
    public UIEvent_ResetForAnimationClip()
    {

    }
  }
}
