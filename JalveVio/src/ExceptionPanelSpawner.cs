using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class ExceptionPanelSpawner : BaseMenuSpawner 
{
    public bool editorSupress = false;
    public bool editorTest = false;

    bool supress = false;
    bool showAutoSave = false;

    override protected void Awake()
    {
        base.Awake();
        Application.logMessageReceived += OnLog;
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        #if UNITY_EDITOR
        if (!editorTest)
        {
            return;
        }
        #endif

        if (type == LogType.Exception || type == LogType.Error)
        {
            if (supress)
            {
                return;
            }
            if (!IsShown)
            {
                Show();
                ((ExceptionPanel)clone).Configure(condition, stackTrace, showAutoSave);
                if (EventsManager.Instance != null)
                {
                    EventsManager.Instance.SendEvent(new UIEvent_ExceptionShown());
                }
            }
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);
        switch (baseEvent)
        {
            case UIEvent_SupressExceptionWarnings eventSupress:
                supress = eventSupress.supress;
                break;
            case UIEvent_NewProjectLoaded eventProjectLoaded:
            case UIEvent_FileOpened eventFileOpened:
                showAutoSave = true;
                break;
            case UIEvent_ClearForFileOpening eventClearForOpenning:
                showAutoSave = false;
                break;
            default:
                break;
        }
    }
}
