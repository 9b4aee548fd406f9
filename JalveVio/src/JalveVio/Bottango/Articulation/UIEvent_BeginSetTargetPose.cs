using JalveVio.Core.Events;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Carries the target pose whose editing begins.
    /// </summary>
    public class UIEvent_BeginSetTargetPose : BaseEvent
    {
        public TargetPose targetPose { get; }

        public UIEvent_BeginSetTargetPose(TargetPose targetPose)
        {
            this.targetPose = targetPose;
        }
    }
}
