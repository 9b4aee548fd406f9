using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the motor whose horn visual configuration changed.
  /// </summary>
  public class UIEvent_MotorHornVisualConfigurationChanged : BaseEvent
  {
    public Motor motor { get; }

    public UIEvent_MotorHornVisualConfigurationChanged(Motor motor)
    {
      this.motor = motor;
    }
  }
}
