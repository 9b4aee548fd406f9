using JalveVio.Core.Events;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Sent when target pose editing ends. This event carries no data.
    /// </summary>
    public class UIEvent_EndSetTargetPose : BaseEvent
    {
        public UIEvent_EndSetTargetPose()
        {

        }
    }
}
