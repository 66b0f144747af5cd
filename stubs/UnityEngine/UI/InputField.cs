// Stand-in for Unity's UnityEngine.UI.InputField (stubs/UnityEngine): text with characterLimit, onValueChanged and onEndEdit.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, ISubmitHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] int m_CharacterLimit;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); } }

        // As in Unity's single-line field: ignored when equal to the text; else null becomes "", NUL, newline and tab
        // characters are dropped, the text is cut to characterLimit when that is above 0, and onValueChanged fires.
        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                string v = (value ?? "").Replace("\0", "").Replace("\n", "").Replace("\t", "");
                m_Text = m_CharacterLimit > 0 && v.Length > m_CharacterLimit ? v.Substring(0, m_CharacterLimit) : v;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        // Unity activates the field for typing here; there is no typing in this stand-in.
        public virtual void OnSubmit(BaseEventData eventData) { }
    }
}
