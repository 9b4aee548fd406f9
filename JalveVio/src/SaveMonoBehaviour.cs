/*
 * Runs autosave and the save shortcut each frame, gated by a flag that project events switch on
 * and off. Clearing for a file open pauses autosave and deletes the current autosave file, and
 * opening or starting a project resumes it and restarts the timer. Quitting deletes the autosave
 * file unless an exception was shown, so the file is kept after a failure.
 */
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;

public class SaveMonoBehaviour : MonoBehaviour, IEventResponder
{
    [SerializeField]
    private bool allowSimCrash = false;

    [SerializeField]
    private float autosaveInterval = 2f;

    /// <summary>
    /// Keeps growing while autosave is paused, so when a mode change re-enables it after more than
    /// autosaveInterval seconds, an autosave runs on the very next frame.
    /// </summary>
    private float timeSinceLastAutoSave = 0f;

    private bool okToAutoSave = true;

    private bool exceptionShown = false;
    public void Start()
    {
        EventsManager.Instance.RegisterResponder(this, true);
        Application.wantsToQuit += WantsToQuit;
    }

    public void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);            
        }              
    }

    private void Update()
    {
        timeSinceLastAutoSave += Time.deltaTime;
        
        if(okToAutoSave && timeSinceLastAutoSave >= autosaveInterval)
        {
            StudioSaveLoad.AutoSave();
            timeSinceLastAutoSave = 0f;
        }

        // Ctrl or Command plus S saves, and holding Alt as well makes it a Save As; it is blocked
        // while autosave is paused, such as during playback.
        if (okToAutoSave && Input.GetKeyDown(KeyCode.S) && ( Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl) || (Input.GetKey(KeyCode.RightCommand) || Input.GetKey(KeyCode.LeftCommand))))
        {
            StudioSaveLoad.SerializeProject(Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt));
        }
    }

    private bool WantsToQuit()
    {
        if(!exceptionShown)
        {
            StudioSaveLoad.TrimAutoSave();
        }

        // Quitting is never held back by this handler.
        return true;
    }

    public void HandleEvent(BaseEvent baseEvent)
    {        
        if(baseEvent is UIEvent_FileOpened||
        baseEvent is UIEvent_NewProjectLoaded)
        {
            okToAutoSave = true;
            timeSinceLastAutoSave = 0f;
        }
        else if(baseEvent is UIEvent_ClearForFileOpening)
        {
            okToAutoSave = false;
            StudioSaveLoad.TrimAutoSave();
        }      
        else if(baseEvent is UIEvent_ExceptionShown)
        {
            okToAutoSave = false;
            exceptionShown = true;
        }
        else if (baseEvent is UIEvent_SetModeModelSolo
        || baseEvent is UIEvent_AnimationBeganPlaying)
        {
            okToAutoSave = false;
        }
        else if (baseEvent is UIEvent_SetModeConfigure
        || baseEvent is UIEvent_SetModeHardware
        || baseEvent is UIEvent_SetModeAnimate
        || baseEvent is UIEvent_SetModeMedia
        || baseEvent is UIEvent_AnimationStoppedPlaying)
        {
            okToAutoSave = true;
        }
    }
}
