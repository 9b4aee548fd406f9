using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the synchronization panel to open for a motor.
  /// </summary>
  public class UIEvent_BeginMotorSynchronization : BaseEvent
  {
    public Motor motor { get; }

    public UIEvent_BeginMotorSynchronization(Motor motor)
    {
      this.motor = motor;
    }
  }
}
