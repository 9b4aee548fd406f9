using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
  /// <summary>
  /// Sent by StudioUndo when a command is registered, redone (Apply) or undone (Revert), and when
  /// the stacks are cleared (Clear, with no command).
  /// </summary>
  public class UIEvent_UndoStackChanged : BaseEvent
  {
    public enum StackChangeType
    {
      /// <summary>A new command was registered; it was already applied by its caller.</summary>
      Register,
      /// <summary>A command was redone.</summary>
      Apply,
      /// <summary>A command was undone.</summary>
      Revert,
      /// <summary>The undo and redo stacks were emptied.</summary>
      Clear
    }

    public ICommandState commandState { get; }
    public StackChangeType stackChangeType { get; }

    /// <summary>
    /// Whether the change affects the saved file, which then needs saving.
    /// </summary>
    public bool effectsWriteStatus { get; }

    public UIEvent_UndoStackChanged(ICommandState commandState, StackChangeType stackChangeType, bool effectsWriteStatus)
    {
      this.commandState = commandState;
      this.stackChangeType = stackChangeType;
      this.effectsWriteStatus = effectsWriteStatus;
    }
  }
}
