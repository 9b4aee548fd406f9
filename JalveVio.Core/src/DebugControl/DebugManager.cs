/*
 * Controls a debug overlay canvas with two panels, one for commands and one for log text. Start
 * hides the whole canvas and leaves the log panel selected, and Close hides it again. ShowCommands
 * and ShowLog switch between the two panels so that only one of them is active.
 */
using UnityEngine;
using TMPro;
using JalveVio.Core.Events;

namespace JalveVio.Core.DebugControl
{
    public class DebugManager : MonoBehaviour
    {
        [SerializeField]
        Canvas debugCanvas;
        [SerializeField]
        SafeArea safeArea;
        [SerializeField]
        GameObject CommandsPanel;
        [SerializeField]
        GameObject logPanel;
        [SerializeField]
        TextMeshProUGUI logText;
        [SerializeField]
        string standardColor = "#f2f2f2";
        [SerializeField]
        string warningColor = "#f1c015";
        [SerializeField]
        string errorColor = "#c50000";
        bool touchDown = false;

        private void Start()
        {
            // Both the Canvas component and its GameObject are turned off, so showing the overlay
            // again needs both turned back on.
            debugCanvas.enabled = false;
            debugCanvas.gameObject.SetActive(false);
            ShowLog();
        }

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
        }

        private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
        {
            string color = standardColor;
            if(type == LogType.Warning)
            {
                color = warningColor;
            }
            if(type == LogType.Error)
            {
                color = errorColor;
            }
            logText.text = string.Format("<color={0}>{1}</color>\n\n{2}",color,condition,logText.text);
        }
        
        private void Update()
        {

        }
        public void Close()
        {
            debugCanvas.enabled = false;
            debugCanvas.gameObject.SetActive(false);
        }

        public void ShowCommands()
        {
            // Each switch sets both panels, so their states never drift apart.
            logPanel.SetActive(false); 
            CommandsPanel.SetActive(true);
        }
        public void ShowLog()
        {
            logPanel.SetActive(true);
            CommandsPanel.SetActive(false);
        }
        public void ResetAll()
        {
        }
    }
}
