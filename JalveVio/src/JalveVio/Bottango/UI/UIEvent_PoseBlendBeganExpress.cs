using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the pose blend that starts being expressed.
  /// </summary>
  public class UIEvent_PoseBlendBeganExpress : BaseEvent
  {
    public PoseBlend poseBlend { get; }

    public UIEvent_PoseBlendBeganExpress(PoseBlend poseBlend)
    {
      this.poseBlend = poseBlend;
    }
  }
}
