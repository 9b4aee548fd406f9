// Stand-in for Unity's Selectable, Button and Slider (UnityEngine.UI): interactable flag and slider value.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            // Only stores the flag here; Unity's setter also updates the control's visual state.
            set { m_Interactable = value; }
        }
    }

    public class Button : Selectable
    {
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_Value;

        public float minValue = 0f;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>Kept within minValue..maxValue; a change raises onValueChanged.</summary>
        public float value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool notify)
        {
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (notify)
            {
                onValueChanged.Invoke(newValue);
            }
        }
    }
}
