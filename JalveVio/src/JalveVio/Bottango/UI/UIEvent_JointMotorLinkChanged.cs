using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the motor joint link that changed.
  /// </summary>
  public class UIEvent_JointMotorLinkChanged : BaseEvent
  {
    public MotorJointLink jointLink { get; }

    public UIEvent_JointMotorLinkChanged(MotorJointLink jointLink)
    {
      this.jointLink = jointLink;
    }
  }
}
