using JalveVio.Core.Events;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Sent once by EventsManager on the first LateUpdate. This event carries no data.
    /// </summary>
    public class UIEvent_AppStart : BaseEvent
    {
        public UIEvent_AppStart()
        {

        }
    }
}
