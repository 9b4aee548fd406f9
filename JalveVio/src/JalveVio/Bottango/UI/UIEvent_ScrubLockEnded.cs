using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationPlayer when the scrub lock from UIEvent_ScrubLock ends. This event carries no
  /// data.
  /// </summary>
  public class UIEvent_ScrubLockEnded : BaseEvent
  {
    public UIEvent_ScrubLockEnded()
    {

    }
  }
}
