using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries a motor whose synchronized state changed, and the new state.
  /// </summary>
  public class UIEVent_MotorSynchronizationChanged : BaseEvent
  {
    public Motor motor { get; }
    public bool synchronized { get; }

    public UIEVent_MotorSynchronizationChanged(Motor motor, bool synchronized)
    {
      this.motor = motor;
      this.synchronized = synchronized;
    }
  }
}
