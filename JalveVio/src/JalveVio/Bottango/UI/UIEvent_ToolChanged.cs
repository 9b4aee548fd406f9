/*
 * Event carrying a ToolsManager.Tool value, read-only after construction.
 */
using JalveVio.Core.Events;
using UnityEngine;

namespace JalveVio.Bottango.UI
{
  public class UIEvent_ToolChanged : BaseEvent
  {
    public ToolsManager.Tool activeTool { get; }

    public UIEvent_ToolChanged(ToolsManager.Tool activeTool)
    {
      this.activeTool = activeTool;
    }
  }
}
