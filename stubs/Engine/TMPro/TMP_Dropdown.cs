// Stand-in for TextMeshPro: TMP_Dropdown keeps its options and chosen index, raises onValueChanged when the index
// changes.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        int index;
        List<OptionData> list = new List<OptionData>();
        DropdownEvent changed = new DropdownEvent();

        public List<OptionData> options { get { return list; } set { list = value; } }
        public DropdownEvent onValueChanged { get { return changed; } set { changed = value; } }
        public int value { get { return index; } set { SetValue(value, true); } }
        public void SetValueWithoutNotify(int input) { SetValue(input, false); }

        /// <summary>As TMP does: with no options, or the same index, nothing changes.</summary>
        void SetValue(int input, bool sendCallback)
        {
            if (input == index || list.Count == 0) return;
            index = Mathf.Clamp(input, 0, list.Count - 1);
            if (sendCallback) changed.Invoke(index);
        }
    }
}
