/*
 * Event carrying a single supress flag, read-only after construction.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_SupressExceptionWarnings : BaseEvent
  {
    public bool supress { get; }
    public UIEvent_SupressExceptionWarnings(bool supress)
    {
      this.supress = supress;
    }
  }
}
