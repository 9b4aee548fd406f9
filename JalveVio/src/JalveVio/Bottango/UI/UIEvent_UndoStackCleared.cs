using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by StudioUndo after the undo and redo stacks were emptied. This event carries no data.
  /// </summary>
  public class UIEvent_UndoStackCleared : BaseEvent
  {
    public UIEvent_UndoStackCleared()
    {
    }
  }
}
