using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationPlayer when playback stops. This event carries no data.
  /// </summary>
  public class UIEvent_AnimationStoppedPlaying : BaseEvent
  {
    public UIEvent_AnimationStoppedPlaying()
    {

    }
  }
}
