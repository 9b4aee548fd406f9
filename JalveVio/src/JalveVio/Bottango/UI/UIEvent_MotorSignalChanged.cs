using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the motor whose signal values changed.
  /// </summary>
  public class UIEvent_MotorSignalChanged : BaseEvent
  {
    public Motor motor { get; }

    public UIEvent_MotorSignalChanged(Motor motor)
    {
      this.motor = motor;
    }
  }
}
