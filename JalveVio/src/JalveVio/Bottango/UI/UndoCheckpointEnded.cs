using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by StudioUndo after an undo or redo has run, and when its domain changes. This event
  /// carries no data.
  /// </summary>
  public class UndoCheckpointEnded : BaseEvent
  {
    public UndoCheckpointEnded()
    {
    }
  }
}
