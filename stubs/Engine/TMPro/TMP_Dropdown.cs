// Stand-in for TextMeshPro: TMP_Dropdown keeps its options and chosen index, raises onValueChanged when the index
// changes; a click shows the options as a list whose items choose one.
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
            public OptionData() { }
            [SerializeField] string m_Text;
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

        GameObject shownList;

        /// <summary>As TMP does on a click: shows the options under a "Dropdown List", one "Item i: text" each, whose click
        /// chooses that option and hides the list.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || !IsInteractable() || shownList != null) return;
            shownList = new GameObject("Dropdown List", typeof(RectTransform));
            shownList.transform.SetParent(transform, false);
            for (int i = 0; i < list.Count; i++)
            {
                int option = i;
                var item = new GameObject("Item " + i + ": " + list[i].text, typeof(RectTransform));
                item.transform.SetParent(shownList.transform, false);
                var label = new GameObject("Item Label", typeof(RectTransform));
                label.transform.SetParent(item.transform, false);
                label.AddComponent<TextMeshProUGUI>().text = list[i].text;
                item.AddComponent<Button>().onClick.AddListener(() => { value = option; Hide(); });
            }
        }

        void Hide()
        {
            if (shownList != null) Destroy(shownList);
            shownList = null;
        }

        /// <summary>As TMP does: with no options, or the same index, nothing changes.</summary>
        void SetValue(int input, bool sendCallback)
        {
            if (input == index || list.Count == 0) return;
            index = Mathf.Clamp(input, 0, list.Count - 1);
            if (sendCallback) changed.Invoke(index);
        }
    }
}
