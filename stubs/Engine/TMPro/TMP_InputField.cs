// Stand-in for TextMeshPro: TMP_InputField holds its text, raises onValueChanged when it changes (StandIn.UiInput.Type
// types into it), and shows the text in its text component (masked for passwords).
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string value = "";
        OnChangeEvent changed = new OnChangeEvent();

        public TMP_Text textComponent { get; set; }
        public ContentType contentType { get; set; }
        public OnChangeEvent onValueChanged { get { return changed; } set { changed = value; } }

        public string text { get { return value; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        void SetText(string input, bool sendCallback)
        {
            input = input ?? "";
            if (value == input) return;
            value = input;
            UpdateLabel();
            if (sendCallback) changed.Invoke(value);
        }

        public void ForceLabelUpdate() { UpdateLabel(); }

        void UpdateLabel()
        {
            bool hidden = contentType == ContentType.Password || contentType == ContentType.Pin;
            if (textComponent != null) textComponent.text = hidden ? new string('*', value.Length) : value;
        }

        /// <summary>What typing does: the text becomes the typed one.</summary>
        internal void TypeText(string input) { text = input; }
    }
}
