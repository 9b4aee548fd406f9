/*
 * File toolbar that shows the project name and a saved or unsaved-work icon, with save and open
 * buttons. Awake reads StudioSaveLoad's current path and unsaved flag. After that, saved, opened
 * and cleared events update the name, and undo-stack and dirty events switch the icon. Save and
 * open clicks are passed to StudioSaveLoad.
 */
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using UnityEngine.EventSystems;
using TMPro;
using System.IO;

public class ToolsFile : MonoBehaviour, IEventResponder {

    [SerializeField] TextMeshProUGUI fileName;
    [SerializeField] GameObject saveImage;
    [SerializeField] GameObject saveUnsavedWorkImage;

    #region Event Response
    void Awake() {
        EventsManager.Instance.RegisterResponder(this);
        saveImage.SetActive(true);
        saveUnsavedWorkImage.SetActive(false);
        // The two icons are kept mutually exclusive, and the unsaved icon shows while
        // StudioSaveLoad reports unsaved changes.
        saveImage.SetActive(!StudioSaveLoad.UnsavedChanged);
        saveUnsavedWorkImage.SetActive(StudioSaveLoad.UnsavedChanged);
        if (StudioSaveLoad.FilePathExists) {
            fileName.text = Path.GetFileNameWithoutExtension(StudioSaveLoad.FilePath);
        }
    }

    void OnDestroy() {
        if (EventsManager.Instance != null)
            EventsManager.Instance.RegisterResponder(this, false);
    }

    public void HandleEvent(BaseEvent baseEvent) {
        if (baseEvent is UIEvent_FileSaved fileSaved) {
            fileName.text = fileSaved.fileName;
            saveImage.SetActive(true);
            saveUnsavedWorkImage.SetActive(false);
        }
        else if (baseEvent is UIEvent_FileOpened fileOpened) {
            fileName.text = fileOpened.fileName;
            saveImage.SetActive(true);
            saveUnsavedWorkImage.SetActive(false);
        }
        else if (baseEvent is UIEvent_ClearForFileOpening clearForFile) {
            fileName.text = "Untiled Project";
        }
        else if (baseEvent is UIEvent_UndoStackChanged changedStack) {
            // Only undo-stack changes flagged as affecting write status mark the work unsaved.
            // This branch does not clear the icon; only save, open or dirty events do.
            if (changedStack.effectsWriteStatus) {
                saveImage.SetActive(false);
                saveUnsavedWorkImage.SetActive(true);
            }
        }
        else if (baseEvent is UIEvent_SaveStateDirty dirtyEvent) {
            saveImage.SetActive(!StudioSaveLoad.UnsavedChanged);
            saveUnsavedWorkImage.SetActive(StudioSaveLoad.UnsavedChanged);
        }
    }
    #endregion

    public void HandleSaveClicked() {
        // Clearing the EventSystem selection leaves no button focused. Holding either Shift key is
        // passed as SerializeProject's flag.
        EventSystem.current.SetSelectedGameObject(null);
        StudioSaveLoad.SerializeProject(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));
    }

    public void HandleOpenClicked() {
        EventSystem.current.SetSelectedGameObject(null);
        StudioSaveLoad.OpenAProject();
    }
}
