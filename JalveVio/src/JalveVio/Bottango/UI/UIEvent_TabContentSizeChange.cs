/*
 * Event carrying one float newSize, read-only after construction.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_TabContentSizeChange : BaseEvent
  {
    public float newSize { get; }
    public UIEvent_TabContentSizeChange(float newSize) 
    {
      this.newSize = newSize;
    }
  }
}
