using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationPlayer when playback starts. This event carries no data.
  /// </summary>
  public class UIEvent_AnimationBeganPlaying : BaseEvent
  {
    public UIEvent_AnimationBeganPlaying()
    {

    }
  }
}
