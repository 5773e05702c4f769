// Stand-in for TextMeshPro (namespace TMPro): texts that hold their string and colour and report changes, and the
// input field, focused while it is the EventSystem's selected object.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        /// <summary>Host: raised whenever a text's value changes.</summary>
        public static event Action<TMP_Text> TextChanged;

        [SerializeField] string m_text = "";
        public string text
        {
            get => m_text;
            set
            {
                if (m_text == value) return;
                m_text = value;
                TextChanged?.Invoke(this);
            }
        }
        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder;
    }

    public class TMP_InputField : Selectable, ISelectHandler, IDeselectHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        [SerializeField] string m_Text = "";

        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
        public void SetTextWithoutNotify(string input) => m_Text = input;

        /// <summary>Focused while selected in the current EventSystem.</summary>
        public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;

        /// <summary>Host: the focused input field, or null (the host types into it by setting text).</summary>
        public static TMP_InputField focused =>
            EventSystem.current?.currentSelectedGameObject?.GetComponent<TMP_InputField>() is TMP_InputField f && f.isActiveAndEnabled ? f : null;

        public void OnSelect(BaseEventData eventData) => onSelect.Invoke(m_Text);
        /// <summary>Leaving the field ends the edit, as TextMeshPro does.</summary>
        public void OnDeselect(BaseEventData eventData)
        {
            onEndEdit.Invoke(m_Text);
            onDeselect.Invoke(m_Text);
        }
    }
}
