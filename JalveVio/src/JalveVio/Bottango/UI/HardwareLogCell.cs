/*
 * Formats one driver-log line for the hardware log list. Configure picks a text colour and
 * activates one icon from the message type. It also trims the text for some types: errors lose
 * everything from the first "trace", and incoming and outgoing lines lose a fixed leading prefix.
 */
using BotTangoSerial;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class HardwareLogCell : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private Color logColor = Color.white;
        [SerializeField] private Color errColor = Color.white;
        [SerializeField] private Color inColor = Color.white;
        [SerializeField] private Color outColor = Color.white;
        [SerializeField] private Color warnColor = Color.white;
        [SerializeField] private GameObject errImage;
        [SerializeField] private GameObject logImage;
        [SerializeField] private GameObject inImage;
        [SerializeField] private GameObject outImage;
        [SerializeField] private GameObject warnImage;

        /// <summary>
        /// Each call activates one type icon and never deactivates the others, so a cell is meant
        /// to be configured once.
        /// </summary>
        public void Configure(LogMessage message)
        {
            string txt = message.message;

            if (message.messageType == LogMessage.MessageType.Log)
            {
                text.color = logColor;
                logImage.SetActive(true);

            }else if (message.messageType == LogMessage.MessageType.Error)
            {
                text.color = errColor;
                errImage.SetActive(true);

                // Cuts the error at the first "trace": "Timeout trace at X" becomes "Timeout ".
                if (txt.Contains("trace"))
                {
                    int index = txt.IndexOf("trace");
                    txt = txt.Remove(index);
                }
            }
            else if (message.messageType == LogMessage.MessageType.Incoming)
            {
                text.color = inColor;
                // Drops the first 2 characters; incoming text must be at least 2 characters long
                // or String.Remove throws.
                txt = txt.Remove(0, 2);
                inImage.SetActive(true);
            }
            else if (message.messageType == LogMessage.MessageType.Outgoing)
            {
                text.color = outColor;
                // Drops the first 4 characters, so outgoing text needs at least 4.
                txt = txt.Remove(0, 4);
                outImage.SetActive(true);
            }
            else if (message.messageType == LogMessage.MessageType.Warning)
            {
                text.color = warnColor;
                warnImage.SetActive(true);
            }
            // Warnings and logs keep their text unchanged; every type gets the same six-space
            // lead.
            text.text = "      " + txt;
        }
    }
}
