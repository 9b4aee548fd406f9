using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the motor and joint of a link just deleted.
  /// </summary>
  public class UIEvent_JointMotorLinkDeleted : BaseEvent
  {
    public Motor motor { get; }
    public ArticulationJoint articulationJoint { get; }

    public UIEvent_JointMotorLinkDeleted(Motor motor, ArticulationJoint articulationJoint)
    {
      this.motor = motor;
      this.articulationJoint = articulationJoint;
    }
  }
}
