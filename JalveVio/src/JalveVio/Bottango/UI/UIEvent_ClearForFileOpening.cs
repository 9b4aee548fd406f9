/*
 * Event with no payload; responders match it by type alone.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_ClearForFileOpening : BaseEvent
  {
    public UIEvent_ClearForFileOpening()
    {

    }
  }
}
