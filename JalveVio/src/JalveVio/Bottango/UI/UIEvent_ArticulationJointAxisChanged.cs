using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the joint whose axis changed.
  /// </summary>
  public class UIEvent_ArticulationJointAxisChanged : BaseEvent
  {
    public ArticulationJoint joint { get; }

    public UIEvent_ArticulationJointAxisChanged(ArticulationJoint joint)
    {
      this.joint = joint;
    }
  }
}
