using System.Collections.Generic;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries a pose blend and the weight points just removed.
  /// </summary>
  public class UIEvent_PoseBlendTargetPoseRemoved : BaseEvent
  {
    public PoseBlend poseBlend { get; }
    public List<PoseBlend.PoseBlendWeightPoint> weightPoints { get; }

    public UIEvent_PoseBlendTargetPoseRemoved(PoseBlend poseBlend, List<PoseBlend.PoseBlendWeightPoint> weightPoints)
    {
      this.poseBlend = poseBlend;
      this.weightPoints = weightPoints;
    }
  }
}
