using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the animation export menu to close. This event carries no data.
  /// </summary>
  public class UIEvent_HideExportModal : BaseEvent
  {
    public UIEvent_HideExportModal()
    {

    }
  }
}
