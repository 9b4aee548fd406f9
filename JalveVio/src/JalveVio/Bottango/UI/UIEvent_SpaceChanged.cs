/*
 * Event carrying a ToolsManager.Space value, read-only after construction.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_SpaceChanged : BaseEvent
  {
    public ToolsManager.Space activeSpace { get; }

    public UIEvent_SpaceChanged(ToolsManager.Space activeSpace)
    {
      this.activeSpace = activeSpace;
    }
  }
}
