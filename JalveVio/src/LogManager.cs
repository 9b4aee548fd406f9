/*
 * Collects log messages in a list that survives scene loads, and announces each new message to the
 * UI by sending a UIEvent_LogUpdated through EventsManager.
 */
using System.Collections.Generic;
using JalveVio.Core.Events;
using JalveVio.Bottango.UI;
using UnityEngine;

public class LogManager : MonoBehaviour
{
    private static LogManager _instance;
    public static LogManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LogManager>();
            }
            return _instance;
        }
    }

    public List<LogMessage> logMessages = new List<LogMessage>();

    public bool consoleLog = false;

    private void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    public void Log(string msg)
    {
        LogMessage logMessage = new LogMessage(msg);
        logMessages.Add(logMessage);
        // Adding the 50001st message drops the oldest one, so the list never holds more than
        // 50000.
        if (logMessages.Count > 50000)
        {
            logMessages.RemoveAt(0);
        }

        UIEvent_LogUpdated uiEvt = new UIEvent_LogUpdated(logMessage);
        EventsManager.Instance.SendEvent(uiEvt);
    }

    public void StackTraceLog(string msg)
    {
    }
}
