using JalveVio.Bottango.Articulation;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the motor joint link whose conflict resolution strategy changed.
  /// </summary>
  public class UIEvent_MotorLinkConflictResolutionStrategyChanged : BaseEvent
  {
    public MotorJointLink jointLink { get; }

    public UIEvent_MotorLinkConflictResolutionStrategyChanged(MotorJointLink jointLink)
    {
      this.jointLink = jointLink;
    }
  }
}
