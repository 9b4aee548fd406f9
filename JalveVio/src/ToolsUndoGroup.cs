/*
 * Undo and redo buttons whose clickable state follows StudioUndo availability. OnEnable reads
 * availability directly, and undo-stack change events and checkpoint begin or end events re-read
 * it. A cleared stack disables both buttons, and clicks call Undo or Redo.
 */
using UnityEngine;
using UnityEngine.UI;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using JalveVio.Bottango.Articulation;

public class ToolsUndoGroup : MonoBehaviour, IEventResponder {

    public Button undoButton;
    public Button redoButton;

    #region Event Response
    void Awake() {
        EventsManager.Instance.RegisterResponder(this);
    }

    void OnDestroy() {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    /// <summary>
    /// OnEnable runs after Awake's registration and sets the buttons from the current undo state
    /// each time the group becomes active.
    /// </summary>
    void OnEnable() {
        undoButton.interactable = StudioUndo.Instance.UndoAvailable;
        redoButton.interactable = StudioUndo.Instance.RedoAvailable;
    }

    public void HandleEvent(BaseEvent baseEvent) {
        if (baseEvent is UIEvent_UndoStackChanged 
              || baseEvent is UndoCheckpointBegan 
              || baseEvent is UndoCheckpointEnded) {
            undoButton.interactable = StudioUndo.Instance.UndoAvailable;
            redoButton.interactable = StudioUndo.Instance.RedoAvailable;
        }
        else if (baseEvent is UIEvent_UndoStackCleared ) {
            // A cleared stack disables both buttons without querying StudioUndo.
            undoButton.interactable = false;
            redoButton.interactable = false;
        }
    }
    #endregion

    public void HandleUndoClicked() {
        StudioUndo.Instance.Undo();
    }

    public void HandleRedoClicked() {
        StudioUndo.Instance.Redo();
    }
}
