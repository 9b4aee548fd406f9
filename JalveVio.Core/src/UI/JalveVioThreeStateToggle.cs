using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace JalveVio.Core.UI
{
    /// <summary>
    /// Toggle with a third, held-down state (some but not all children on). A click turns it off
    /// from on and on otherwise; SetState raises onValueChanged only when notify is true and the
    /// state changes.
    /// </summary>
    public class JalveVioThreeStateToggle : MonoBehaviour, IPointerClickHandler
    {
        public enum ThreeStateToggleState
        {
            off,
            on,
            heldDown
        }

        public UnityEvent<ThreeStateToggleState> onValueChanged = new UnityEvent<ThreeStateToggleState>();

        [SerializeField]
        private ThreeStateToggleState state;

        public void SetState(ThreeStateToggleState state, bool notify)
        {
            bool changed = this.state != state;
            this.state = state;
            if (notify && changed)
            {
                onValueChanged.Invoke(state);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            SetState(state == ThreeStateToggleState.on ? ThreeStateToggleState.off : ThreeStateToggleState.on, true);
        }
    }
}
