/*
 * Keeps the master live toggle in line with the serial communications live state and lets Escape
 * switch live off. Master-live events are mirrored onto the toggle, and SetMaster carries a toggle
 * change the other way to SerialCommsManager. Escape is ignored while a file browser is open; the
 * browser's open and close events set and clear supressKeyboard.
 */
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using JalveVio.Core;
using JalveVio.Bottango.UI;

public class ModeMaster : MonoBehaviour, IEventResponder
{
        [SerializeField] JalveVioToggle toggle;

        bool supressKeyboard = false;

        #region Event Response
        public void Awake() {
            EventsManager.Instance.RegisterResponder(this);
        }

        public void Start() {
            // Start runs after Awake's registration and reads the current live state, so the
            // toggle is correct before any event arrives.
            toggle.SetState(SerialCommsManager.Instance.live);
        }

        public void OnDestroy() {
            if (EventsManager.Instance != null)
                EventsManager.Instance.RegisterResponder(this, false);
        }

        public void HandleEvent(BaseEvent baseEvent) {

            if (baseEvent is UIEvent_MasterLiveStateChanged masterLiveStateChange) {
                toggle.SetState(masterLiveStateChange.isLive, true);
            }
            else if (baseEvent is UIEvent_FileBrowswerOpened) {
                supressKeyboard = true;
            }
            else if (baseEvent is UIEvent_FileBrowswerClosed){
                supressKeyboard = false;
            }
        }

        public void Update()
        {
            if (supressKeyboard)
                return;

            if(SerialCommsManager.Instance.live && Input.GetKeyDown(KeyCode.Escape))
            {
                SerialCommsManager.Instance.SetLive(false);
            }
        }

        public void SetMaster(bool isOn) {
            SerialCommsManager.Instance.SetLive(isOn);
        }
        #endregion
}
