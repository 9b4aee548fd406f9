using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the generic modal to close. This event carries no data.
  /// </summary>
  public class UIEvent_HideGenericModal : BaseEvent
  {
    public UIEvent_HideGenericModal()
    {

    }
  }
}
