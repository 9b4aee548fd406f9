using JalveVio.Core.Events;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Sent when a selection set starts asking the user to pick an item in the scene. This event
    /// carries no data.
    /// </summary>
    public class UIEvent_BeginIndication : BaseEvent
    {
        public UIEvent_BeginIndication()
        {

        }
    }
}
