using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// On/off toggle. A click flips it and raises onValueChanged; SetState raises it only when
    /// notify is true and the state really changes. A change made while any toggle's
    /// onValueChanged is running (a listener syncing other toggles) does not raise it again, so
    /// toggles that mirror one another cannot call back and forth.
    /// </summary>
    public class JalveVioToggle : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        /// <summary>
        /// Shown while the toggle is on, when set.
        /// </summary>
        [SerializeField]
        private GameObject onGraphic;

        [SerializeField]
        private bool on;

        private static bool notifying;

        public bool isOn
        {
            get { return on; }
        }

        public void SetState(bool on, bool notify = true)
        {
            bool changed = this.on != on;
            this.on = on;
            if (onGraphic != null)
            {
                onGraphic.SetActive(on);
            }
            if (notify && changed && !notifying)
            {
                notifying = true;
                try
                {
                    onValueChanged.Invoke(on);
                }
                finally
                {
                    notifying = false;
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            SetState(!on, true);
        }
    }
}
