using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the progress of the running simulation from 0 to 1.
  /// </summary>
  public class UIEvent_SimulationUpdated : BaseEvent
  {
    public float normalizedProgress { get; }

    public UIEvent_SimulationUpdated(float normalizedProgress)
    {
      this.normalizedProgress = normalizedProgress;
    }
  }
}
