/*
 * Event carrying one float in a public field, writable after construction.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_ScreenDPIChanged : BaseEvent
  {
    public float newScaleFactor;
    public UIEvent_ScreenDPIChanged(float newScaleFactor)
    {
      this.newScaleFactor = newScaleFactor;
    }
  }
}
