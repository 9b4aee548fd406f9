using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the joint whose axis is previewed.
  /// </summary>
  public class UIEvent_PreviewArticulationJointAxis : BaseEvent
  {
    public ArticulationJoint joint { get; }

    public UIEvent_PreviewArticulationJointAxis(ArticulationJoint joint)
    {
      this.joint = joint;
    }
  }
}
