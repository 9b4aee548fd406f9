// Stand-in for TextMesh Pro's TMP_InputField (TMPro): holds the text and focus state and raises its events as Unity does.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEvent<string>
        {
        }

        protected string m_Text = string.Empty;
        protected TMP_Text m_TextComponent;

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();

        /// <summary>A changed text raises onValueChanged; the shown text component follows.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value;
                if (m_TextComponent != null)
                {
                    m_TextComponent.text = value;
                }
                onValueChanged.Invoke(value);
            }
        }

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; }
        }

        /// <summary>True while the field is being edited (between Activate and Deactivate).</summary>
        public bool isFocused { get; private set; }

        /// <summary>True when the last edit ended with Escape; set by whoever ends the edit.</summary>
        public bool wasCanceled { get; set; }

        public void ActivateInputField()
        {
            if (isFocused)
            {
                return;
            }
            isFocused = true;
            wasCanceled = false;
            onSelect.Invoke(m_Text);
        }

        /// <summary>Ends editing: raises onEndEdit, then onDeselect.</summary>
        public void DeactivateInputField(bool preserveSelection = false)
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }

        /// <summary>No caret is shown here, so there is nothing to move.</summary>
        public void MoveTextStart(bool shift)
        {
        }
    }
}
