using JalveVio.Core.Events;

namespace JalveVio.Bottango.Articulation
{
    /// <summary>
    /// Sent when the joint panel closes. This event carries no data.
    /// </summary>
    public class UIEvent_HideJointPanel : BaseEvent
    {
        public UIEvent_HideJointPanel()
        {

        }
    }
}
