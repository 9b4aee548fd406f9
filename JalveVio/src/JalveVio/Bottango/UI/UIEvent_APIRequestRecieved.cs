using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by APIManager when an API request arrives. This event carries no data.
  /// </summary>
  public class UIEvent_APIRequestRecieved : BaseEvent
  {
    public UIEvent_APIRequestRecieved()
    {

    }
  }
}
