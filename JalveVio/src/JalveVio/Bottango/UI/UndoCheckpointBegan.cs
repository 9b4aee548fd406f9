using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by StudioUndo just before an undo or redo runs; until UndoCheckpointEnded neither is
  /// available. This event carries no data.
  /// </summary>
  public class UndoCheckpointBegan : BaseEvent
  {
    public UndoCheckpointBegan()
    {
    }
  }
}
