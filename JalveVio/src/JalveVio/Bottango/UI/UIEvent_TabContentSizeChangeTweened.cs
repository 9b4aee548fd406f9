/*
 * Event with no payload; responders match it by type alone.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_TabContentSizeChangeTweened : BaseEvent
  {
    public UIEvent_TabContentSizeChangeTweened()
    { 
    }
  }
}
