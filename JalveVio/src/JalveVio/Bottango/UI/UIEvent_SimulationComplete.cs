using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent when a physics simulation run completes. This event carries no data.
  /// </summary>
  public class UIEvent_SimulationComplete : BaseEvent
  {
    public UIEvent_SimulationComplete()
    {

    }
  }
}
