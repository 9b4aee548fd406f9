using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent when the simulation results are cleared. This event carries no data.
  /// </summary>
  public class UIEvent_SimulationCleared : BaseEvent
  {
    public UIEvent_SimulationCleared()
    {

    }
  }
}
