using JalveVio.Core.Events;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Sent once by EventsManager right after UIEvent_AppStart. This event carries no data.
    /// </summary>
    public class UIEvent_AppInitialConfig : BaseEvent
    {
        public UIEvent_AppInitialConfig()
        {

        }
    }
}
