using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by AnimationToolsPanel when the simulation view shows the divergence. This event carries
  /// no data.
  /// </summary>
  public class UIEvent_SimulationViewChanged_Divergence : BaseEvent
  {
    public UIEvent_SimulationViewChanged_Divergence()
    {

    }
  }
}
