using JalveVio.Core.Events;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Sent when the joint panel opens. This event carries no data.
    /// </summary>
    public class UIEvent_ShowJointPanel : BaseEvent
    {
        public UIEvent_ShowJointPanel()
        {

        }
    }
}
