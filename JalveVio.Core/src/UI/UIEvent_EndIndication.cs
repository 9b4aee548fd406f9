using JalveVio.Core.Events;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Sent when the pick begun with UIEvent_BeginIndication ends. This event carries no data.
    /// </summary>
    public class UIEvent_EndIndication : BaseEvent
    {
        public UIEvent_EndIndication()
        {

        }
    }
}
