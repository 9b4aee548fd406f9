using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationToolsPanel when the simulation view is shown. This event carries no data.
  /// </summary>
  public class UIEvent_AnimationViewEnteredSimulate : BaseEvent
  {
    public UIEvent_AnimationViewEnteredSimulate()
    {

    }
  }
}
