/*
 * Holds one mode tab's text, icon and background, and recolors them between an active and an
 * inactive palette when SetActive is called, leaving any unassigned graphic untouched.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class ModeTab : MonoBehaviour
    {
        public TextMeshProUGUI text;
        public Image image;
        public Image bg;
        public Color activeColor;
        public Color inactiveColor;
        public Color bgactiveColor;
        public Color bginactiveColor;

        /// <summary>
        /// Tells ModeTabs which editor mode a click on this tab should request.
        /// </summary>
        public ModeTabs.ModeType modeType;

        private bool active;
        public void SetActive(bool active)
        {
            this.active = active;
            if (text != null)
            {
                text.color = active ? activeColor : inactiveColor;
            }
            if (image != null)
            {
                image.color = active ? activeColor : inactiveColor;
            }
            if (bg != null)
            {
                bg.color = active ? bgactiveColor : bginactiveColor;
            }
        }
    }
}
