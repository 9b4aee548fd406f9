using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent when synchronization of a motor ends.
  /// </summary>
  public class UIEvent_EndMotorSynchronization : BaseEvent
  {
    public Motor motor { get; }

    public UIEvent_EndMotorSynchronization(Motor motor)
    {
      this.motor = motor;
    }
  }
}
