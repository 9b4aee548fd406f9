using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationToolsPanel when the simulation view shows the simulation only. This event
  /// carries no data.
  /// </summary>
  public class UIEvent_SimulationViewChanged_SimOnly : BaseEvent
  {
    public UIEvent_SimulationViewChanged_SimOnly()
    {

    }
  }
}
