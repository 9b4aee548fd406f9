using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Asks the animation export menu to open. This event carries no data.
  /// </summary>
  public class UIEvent_ShowExportModal : BaseEvent
  {
    public UIEvent_ShowExportModal()
    {

    }
  }
}
