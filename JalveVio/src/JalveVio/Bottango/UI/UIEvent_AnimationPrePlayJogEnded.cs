using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationPlayer when the jog before playback ends. This event carries no data.
  /// </summary>
  public class UIEvent_AnimationPrePlayJogEnded : BaseEvent
  {
    public UIEvent_AnimationPrePlayJogEnded()
    {

    }
  }
}
