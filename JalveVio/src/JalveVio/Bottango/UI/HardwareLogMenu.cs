/*
 * Builds and maintains the scrolling hardware log view. Configure fills it with the latest 250
 * messages and subscribes to log updates. Each later message is appended by cloning a template
 * cell. LateUpdate, OnScroll and ChangeLock share the lockToBottom flag, which keeps the view
 * pinned to the newest entry until the user scrolls away. SaveLog writes the whole current log to
 * a user-chosen text file.
 */
using Crosstales.FB;
using System.Collections.Generic;
using System.IO;
using JalveVio.Core.Events;
using JalveVio.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class HardwareLogMenu : MonoBehaviour, IEventResponder
    {
        [SerializeField] private HardwareLogCell driverLogCellTemplate;
        [SerializeField] private ScrollRect scrollRect;

        /// <summary>
        /// When true, LateUpdate snaps the scroll view back to the bottom each frame.
        /// </summary>
        private bool lockToBottom = false;

        [SerializeField] private GameObject truncatedMessage;

        public void Configure()
        {
            // The template is made active while cloning so the copies start active, then it is
            // hidden again so it never shows as a row itself.
            driverLogCellTemplate.gameObject.SetActive(true);

            int startIndex = 0;
            if (LogManager.Instance.logMessages.Count > 250)
            {
                // With 300 messages, startIndex is 50, so entries 50–299 are shown and the
                // truncation note appears.
                startIndex = LogManager.Instance.logMessages.Count - 250;
                truncatedMessage.SetActive(true);
            }
            else
            {
                truncatedMessage.SetActive(false);
            }

            for (int i = startIndex; i < LogManager.Instance.logMessages.Count; i++)
            {
                AddCell(LogManager.Instance.logMessages[i]);
            }

            driverLogCellTemplate.gameObject.SetActive(false);

            EventsManager.Instance.RegisterResponder(this);

            // In a ScrollRect a normalized y of 0 is the bottom, so this jumps to the newest
            // entry.
            scrollRect.normalizedPosition = new Vector2(0, 0);
            lockToBottom = true;
        }

        public void OnDestroy()
        {
            if (EventsManager.Instance != null)
            {
                EventsManager.Instance.RegisterResponder(this, false);
            }
        }

        public void HandleEvent(BaseEvent baseEvent)
        {
            var evt = baseEvent as UIEvent_LogUpdated;
            if (evt != null)
            {
                // Same activate, clone, deactivate sequence as Configure, so new rows are visible
                // while the template stays hidden.
                driverLogCellTemplate.gameObject.SetActive(true);
                AddCell(evt.newMessage);
                driverLogCellTemplate.gameObject.SetActive(false);
            }
        }

        public void ChangeLock(bool locked)
        {
            lockToBottom = locked;
        }

        public void SaveLog()
        {
            var prevMessages = new List<LogMessage>();
            // Copies the messages before the dialog opens, so the saved file holds the log as it
            // was when Save was pressed.
            prevMessages.AddRange(LogManager.Instance.logMessages);

            string path = string.Empty;

            EventsManager.Instance.SendEvent(new UIEvent_FileBrowswerOpened());
            path = FileBrowser.SaveFile("BottangoDriverLog", "txt");
            // The closed event goes out one frame later rather than right after the dialog
            // returns.
            DelayedCallManager.Instance.NextFrameCall(() =>
            {
                EventsManager.Instance.SendEvent(new UIEvent_FileBrowswerClosed());
            });

            // An empty path from the save dialog writes nothing.
            if (path != string.Empty)
            {
                // Opened with append false, so an existing file is overwritten.
                StreamWriter writer = new StreamWriter(path, false);

                string fullMessage = string.Empty;
                // Joins each message with a CRLF line ending, one per line.
                prevMessages.ForEach(x => { fullMessage += x.message; fullMessage += "\r\n"; });

                writer.WriteLine(fullMessage);
                writer.Close();
            }
        }

        public void LateUpdate()
        {
            if (lockToBottom)
            {
                // Only corrects when the view has drifted above the bottom, so a pinned view is
                // not reassigned every frame.
                if (this.scrollRect.normalizedPosition.y > 0)
                {
                    this.scrollRect.normalizedPosition = new Vector2(0, 0);
                }
            }
        }

        public void AddCell(LogMessage message)
        {
            var newCell = Instantiate(driverLogCellTemplate, driverLogCellTemplate.transform.parent);
            newCell.Configure(message);
        }

        public void OnScroll()
        {
            // Scrolling back to the bottom re-enables pinning; any position above it turns pinning
            // off.
            if (this.scrollRect.normalizedPosition.y <= 0)
            {
                lockToBottom = true;
                return;
            }
            else
            {
                lockToBottom = false;
            }
        }
    }
}
