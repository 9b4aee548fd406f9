using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the joint whose offsets changed.
  /// </summary>
  public class UIEvent_JointOffsetsChanged : BaseEvent
  {
    public ArticulationJoint joint { get; }

    public UIEvent_JointOffsetsChanged(ArticulationJoint joint)
    {
      this.joint = joint;
    }
  }
}
