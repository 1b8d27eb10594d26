// Stand-in for UnityEngine.UI.InputField: text, focus, typed characters through onValidateInput, onValueChanged and onEndEdit.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = string.Empty;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] bool m_CustomCaretColor = false;
        [SerializeField] int m_CaretWidth = 1;

        public OnValidateInput onValidateInput { get; set; }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Color caretColor { get { return m_CaretColor; } set { m_CaretColor = value; } }
        public bool customCaretColor { get { return m_CustomCaretColor; } set { m_CustomCaretColor = value; } }
        public int caretWidth { get { return m_CaretWidth; } set { m_CaretWidth = value; } }
        public int caretPosition { get; set; }
        public bool isFocused { get; private set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value)
                    return;
                m_Text = value;
                caretPosition = Mathf.Clamp(caretPosition, 0, m_Text.Length);
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
                return;
            // Focus is set at once here, whereas Unity only flags the field and focuses it on its
            // next LateUpdate.
            isFocused = true;
        }

        // Focus ends: onEndEdit gets the text, as on Return or when the field loses the selection.
        public void DeactivateInputField()
        {
            if (!isFocused)
                return;
            isFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public void MoveTextEnd(bool shift)
        {
            // shift is ignored here, while in Unity it extends the selection to the end instead of
            // collapsing it.
            caretPosition = m_Text.Length;
        }

        // Typed characters, each through onValidateInput; public here so the console player can type.
        public void Append(string input)
        {
            foreach (char c in input)
            {
                char added = onValidateInput != null ? onValidateInput(m_Text, caretPosition, c) : c;
                if (added == 0)
                    continue;
                int at = caretPosition;
                text = m_Text.Insert(at, added.ToString());
                caretPosition = at + 1;
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
        }
    }
}
