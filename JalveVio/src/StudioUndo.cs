using System.Collections.Generic;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// The undo and redo stacks of ICommandState. Callers apply a change themselves and then register
/// it; Undo reverts and Redo re-applies. A command can be undone or redone only in its own domain
/// (Any fits every domain); the domain follows the app mode.
/// </summary>
public class StudioUndo : MonoBehaviour, IEventResponder
{
    private static StudioUndo _instance;

    /// <summary>
    /// Found in the scene on first access; null if the scene has none.
    /// </summary>
    public static StudioUndo Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<StudioUndo>();
            }
            return _instance;
        }
    }

    public CommandStateDomain currentDomain = CommandStateDomain.Configure;

    private Stack<ICommandState> undoStack = new Stack<ICommandState>();
    private Stack<ICommandState> redoStack = new Stack<ICommandState>();
    private bool registrationLocked;

    /// <summary>
    /// True while an undo or redo runs; commands registered meanwhile are echoes and are dropped.
    /// </summary>
    private bool inProgress;

    public bool UndoAvailable
    {
        get { return undoStack.Count > 0 && CanRun(undoStack.Peek()); }
    }

    public bool RedoAvailable
    {
        get { return redoStack.Count > 0 && CanRun(redoStack.Peek()); }
    }

    void Awake()
    {
        EventsManager.Instance.RegisterResponder(this);
    }

    void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }
    }

    /// <summary>
    /// Records a change that has already been applied. It is dropped when it changes nothing, when
    /// registration is locked, or during an undo or redo. A new command empties the redo stack.
    /// </summary>
    public void RegisterCommandState(ICommandState commandState)
    {
        if (commandState == null || registrationLocked || inProgress || commandState.IsEquivilent())
        {
            return;
        }
        undoStack.Push(commandState);
        redoStack.Clear();
        SendChanged(commandState, UIEvent_UndoStackChanged.StackChangeType.Register);
    }

    public void Undo()
    {
        if (!UndoAvailable)
        {
            return;
        }
        RunCheckpoint(undoStack, redoStack, UIEvent_UndoStackChanged.StackChangeType.Revert);
    }

    public void Redo()
    {
        if (!RedoAvailable)
        {
            return;
        }
        RunCheckpoint(redoStack, undoStack, UIEvent_UndoStackChanged.StackChangeType.Apply);
    }

    /// <summary>
    /// While locked (model-solo mode) new commands are ignored and nothing can be undone or redone.
    /// </summary>
    public void SetRegistrationLock(bool locked)
    {
        registrationLocked = locked;
    }

    /// <summary>
    /// Empties both stacks and tells listeners.
    /// </summary>
    private void Clear()
    {
        undoStack.Clear();
        redoStack.Clear();
        EventsManager.Instance.SendEvent(new UIEvent_UndoStackChanged(null, UIEvent_UndoStackChanged.StackChangeType.Clear, false));
        EventsManager.Instance.SendEvent(new UIEvent_UndoStackCleared());
    }

    private bool CanRun(ICommandState commandState)
    {
        if (inProgress || registrationLocked)
        {
            return false;
        }
        CommandStateDomain domain = commandState.GetDomain();
        return domain == CommandStateDomain.Any || currentDomain == CommandStateDomain.Any || domain == currentDomain;
    }

    /// <summary>
    /// The checkpoint ends as it began even when a listener throws; the error then goes on to the caller.
    /// </summary>
    private void RunCheckpoint(Stack<ICommandState> from, Stack<ICommandState> to, UIEvent_UndoStackChanged.StackChangeType changeType)
    {
        inProgress = true;
        try
        {
            EventsManager.Instance.SendEvent(new UndoCheckpointBegan());

            ICommandState commandState = from.Pop();
            if (changeType == UIEvent_UndoStackChanged.StackChangeType.Revert)
            {
                commandState.Revert();
            }
            else
            {
                commandState.Apply();
            }
            to.Push(commandState);
            SendChanged(commandState, changeType);
        }
        finally
        {
            inProgress = false;
            EventsManager.Instance.SendEvent(new UndoCheckpointEnded());
        }
    }

    /// <summary>
    /// Marks the project unsaved when the command affects the file, then sends the stack change.
    /// </summary>
    private void SendChanged(ICommandState commandState, UIEvent_UndoStackChanged.StackChangeType changeType)
    {
        bool effectsSaveState = commandState.EffectsSaveState();
        if (effectsSaveState)
        {
            StudioSaveLoad.SetSaveStateDirty();
        }
        EventsManager.Instance.SendEvent(new UIEvent_UndoStackChanged(commandState, changeType, effectsSaveState));
    }

    /// <summary>
    /// Clears the stacks when a project is cleared or opened, and follows the app mode into the
    /// matching domain.
    /// </summary>
    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_ClearForFileOpening || baseEvent is UIEvent_FileOpened)
        {
            Clear();
        }
        else if (baseEvent is UIEvent_SetModeConfigure || baseEvent is UIEvent_SetModeModelSolo)
        {
            SetDomain(CommandStateDomain.Configure);
        }
        else if (baseEvent is UIEvent_SetModeAnimate)
        {
            SetDomain(CommandStateDomain.Animate);
        }
        else if (baseEvent is UIEvent_SetModeMedia)
        {
            SetDomain(CommandStateDomain.Audio);
        }
        else if (baseEvent is UIEvent_SetModeHardware)
        {
            SetDomain(CommandStateDomain.Driver);
        }
    }

    /// <summary>
    /// Enters the domain and lets the undo buttons refresh (they do on UndoCheckpointEnded), since
    /// what can be undone or redone follows the domain.
    /// </summary>
    private void SetDomain(CommandStateDomain domain)
    {
        currentDomain = domain;
        EventsManager.Instance.SendEvent(new UndoCheckpointEnded());
    }

    #region Command lookups

    /// <summary>
    /// Whether the command is a T or a MultipleCommandWrapper holding one, at any depth.
    /// </summary>
    public static bool CommandStateIsOrContainsType<T>(ICommandState commandState) where T : ICommandState
    {
        return GetCommandStates<T>(commandState).Count > 0;
    }

    /// <returns>The first T in the command (see GetCommandStates), or null.</returns>
    public static T GetCommandState<T>(ICommandState commandState) where T : class, ICommandState
    {
        List<T> commandStates = GetCommandStates<T>(commandState);
        return commandStates.Count > 0 ? commandStates[0] : null;
    }

    /// <returns>The command itself if it is a T, else the Ts inside it if it is a wrapper.</returns>
    public static List<T> GetCommandStates<T>(ICommandState commandState) where T : ICommandState
    {
        if (commandState is T match)
        {
            return new List<T> { match };
        }
        if (commandState is MultipleCommandWrapper wrapper)
        {
            return wrapper.GetCommands<T>();
        }
        return new List<T>();
    }

    public static IEnumerable<T> GetCommandStatesForUndoEvent<T>(UIEvent_UndoStackChanged undoEvent) where T : ICommandState
    {
        return GetCommandStates<T>(undoEvent.commandState);
    }

    #endregion
}
