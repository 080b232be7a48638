// Stand-in for UnityEngine.UI.InputField (Unity UI): the text, filtered by onValidateInput when set; changes raise onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public OnValidateInput onValidateInput { get; set; }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>Raised by Unity when editing ends; no keyboard edits here, so only a test's own Invoke raises it.</summary>
        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        /// <summary>As Unity's single-line field: newlines and tabs are dropped and each char goes through onValidateInput (0 drops it).</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                value = (value ?? string.Empty).Replace("\n", "").Replace("\t", "");
                if (onValidateInput != null)
                {
                    m_Text = string.Empty;
                    foreach (char c in value)
                    {
                        char accepted = onValidateInput(m_Text, m_Text.Length, c);
                        if (accepted != 0) m_Text += accepted;
                    }
                }
                else
                {
                    m_Text = value;
                }
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }
}
