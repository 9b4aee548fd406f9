using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by StudioSaveLoad when the project has unsaved changes. This event carries no data.
  /// </summary>
  public class UIEvent_SaveStateDirty : BaseEvent
  {
    public UIEvent_SaveStateDirty()
    {

    }
  }
}
