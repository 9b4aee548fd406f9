// Stand-in for TextMesh Pro's TMP_Dropdown (TMPro): holds the options and selected index and raises onValueChanged as Unity does.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// RefreshShownValue only clamps the stored index into the options, where TextMesh Pro's
    /// redraws the caption and leaves the index alone; with no options, Set stores and reports any
    /// index, which TextMesh Pro ignores.
    /// </summary>
    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;

        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        /// <summary>The selected index, kept within the options; a change raises onValueChanged.</summary>
        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public void RefreshShownValue()
        {
            if (m_Options.Count > 0)
            {
                m_Value = UnityEngine.Mathf.Clamp(m_Value, 0, m_Options.Count - 1);
            }
        }

        private void Set(int input, bool notify)
        {
            if (m_Options.Count > 0)
            {
                input = UnityEngine.Mathf.Clamp(input, 0, m_Options.Count - 1);
            }
            if (m_Value == input)
            {
                return;
            }
            m_Value = input;
            if (notify)
            {
                onValueChanged.Invoke(input);
            }
        }
    }
}
