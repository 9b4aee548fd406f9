using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the media select modal to close. This event carries no data.
  /// </summary>
  public class UIEvent_HideMediaSelectModal : BaseEvent
  {
    public UIEvent_HideMediaSelectModal()
    {

    }
  }
}
