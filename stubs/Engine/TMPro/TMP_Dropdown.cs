// Stand-in for TextMeshPro: TMP_Dropdown keeps its options and chosen index, raises onValueChanged when the index
// changes; a click opens the option list, a click on an item there chooses it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get { return m_Text; } set { m_Text = value; } }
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

        /// <summary>Opens the list as TMP does: "Dropdown List" under the dropdown with an item "Item N: text" per option;
        /// clicking an item chooses it and closes the list.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable() || transform.Find("Dropdown List") != null) return;
            var panel = new GameObject("Dropdown List", typeof(RectTransform));
            panel.transform.SetParent(transform, false);
            for (int i = 0; i < list.Count; i++)
            {
                int item = i;
                var button = new GameObject("Item " + i + ": " + list[i].text, typeof(RectTransform)).AddComponent<Button>();
                button.transform.SetParent(panel.transform, false);
                button.onClick.AddListener(() => { value = item; Destroy(panel); });
            }
        }
    }
}
