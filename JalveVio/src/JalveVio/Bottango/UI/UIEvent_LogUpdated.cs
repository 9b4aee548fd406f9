using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Carries the log message just added.
  /// </summary>
  public class UIEvent_LogUpdated : BaseEvent
  {
    public LogMessage newMessage { get; }

    public UIEvent_LogUpdated(LogMessage newMessage)
    {
      this.newMessage = newMessage;
    }
  }
}
