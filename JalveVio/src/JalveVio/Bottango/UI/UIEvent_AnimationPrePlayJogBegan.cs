using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationPlayer when the jog to the start position before playback begins. This event
  /// carries no data.
  /// </summary>
  public class UIEvent_AnimationPrePlayJogBegan : BaseEvent
  {
    public UIEvent_AnimationPrePlayJogBegan()
    {

    }
  }
}
