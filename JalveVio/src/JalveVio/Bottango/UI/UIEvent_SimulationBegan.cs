using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent when a physics simulation run begins. This event carries no data.
  /// </summary>
  public class UIEvent_SimulationBegan : BaseEvent
  {
    public UIEvent_SimulationBegan()
    {

    }
  }
}
