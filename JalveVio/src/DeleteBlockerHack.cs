using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// While blockDelete is set the Delete key must not delete parts; whoever handles Delete reads it.
/// Animate mode sets it on entry (Delete works on keyframes there), and any other mode clears it.
/// </summary>
public class DeleteBlockerHack : MonoBehaviour, IEventResponder
{
    private static DeleteBlockerHack _instance;

    /// <summary>
    /// Found in the scene on first access; null if the scene has none.
    /// </summary>
    public static DeleteBlockerHack Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<DeleteBlockerHack>();
            }
            return _instance;
        }
    }

    public bool blockDelete { get; set; }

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

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_SetModeConfigure || baseEvent is UIEvent_SetModeMedia
            || baseEvent is UIEvent_SetModeHardware || baseEvent is UIEvent_SetModeModelSolo)
        {
            blockDelete = false;
        }
    }
}
