using JalveVio.Core.Events;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Carries which offset of the selected joint is now being edited.
    /// </summary>
    public class UIEvent_JointSelectedOffsetChanged : BaseEvent
    {
        public JointOffsetTarget jointOffsetTarget { get; }

        public UIEvent_JointSelectedOffsetChanged(JointOffsetTarget jointOffsetTarget)
        {
            this.jointOffsetTarget = jointOffsetTarget;
        }
    }
}
