/*
 * Samples the screen DPI about once per second and sets the sibling CanvasScaler's scale factor to
 * 2 at 200 DPI or more and to 1 below that. A UIEvent_ScreenDPIChanged with the new factor is sent
 * only when the factor differs from the last one applied, so listeners hear about transitions
 * rather than every frame.
 */
using JalveVio.Ixdevia;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Ixdevia.UI
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(CanvasScaler))]
    public class CanvasScaleAdjuster : MonoBehaviour
    {
        /// <summary>
        /// Starts equal to the interval so the very first Update reads Screen.dpi instead of using
        /// the default 0.
        /// </summary>
        private float timeSinceLastDpiCheck = 1.0f;
        private float timeBetweenDpiCheck = 1.0f;

        public bool overrideScalerTo2 = false;
        public bool overrideScalerTo1 = false;

        public bool overrideScalerTo05 = false;
        public float screenDpi;
        public CanvasScaler canvasScaler;


        /// <summary>
        /// Factor last applied; its initial 0 matches neither 1 nor 2, so the first Update always
        /// applies a factor and sends the event.
        /// </summary>
        private float lastExpressed;


        void Update()
        {
            timeSinceLastDpiCheck += Time.deltaTime;
            if (timeSinceLastDpiCheck >= timeBetweenDpiCheck)
            {
                screenDpi = Screen.dpi;
                timeSinceLastDpiCheck = 0.0f;
            }

            if (canvasScaler == null)
            {
                canvasScaler = GetComponent<CanvasScaler>();
            }

            if (screenDpi >= 200f && !Mathf.Approximately(lastExpressed, 2.0f))
            {
                canvasScaler.scaleFactor = 2f;
                lastExpressed = 2.0f;
                EventsManager.Instance.SendEvent(new UIEvent_ScreenDPIChanged(2.0f));
            }
            else if (screenDpi < 200f && !Mathf.Approximately(lastExpressed, 1.0f))
            {
                canvasScaler.scaleFactor = 1f;
                lastExpressed = 1.0f;
                EventsManager.Instance.SendEvent(new UIEvent_ScreenDPIChanged(1.0f));
            }
        }
    }
}
