/*
 * Event carrying a ToolsManager.Pivot value, read-only after construction.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_PivotChanged : BaseEvent
  {
    public ToolsManager.Pivot activePivot { get; }

    public UIEvent_PivotChanged(ToolsManager.Pivot activePivot)
    {
      this.activePivot = activePivot;
    }
  }
}
