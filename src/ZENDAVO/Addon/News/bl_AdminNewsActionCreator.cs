/*
 * Pairs the action dropdown with one input field per option index and shows only the field of the
 * chosen action; entries may be null for actions that take no data. The creator reads the chosen
 * index and that field's text when it builds a post.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.News
{
    public class bl_AdminNewsActionCreator : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown actionDropdown = null;
        [SerializeField] private TMP_InputField[] optionsObjects = null;

        /// <summary>
        /// At start, only option 0 hides all fields; any other preset value leaves them as laid
        /// out.
        /// </summary>
        private void Start()
        {
            if(actionDropdown.value == 0)
            {
                foreach(var obj in optionsObjects)
                {
                    if (obj == null) continue;
                    obj.gameObject.SetActive(false);
                }
            }
        }

        public void OnActionChange(int option)
        {
            foreach (var obj in optionsObjects)
            {
                if (obj == null) continue;
                obj.gameObject.SetActive(false);
            }

            if (optionsObjects[option] != null)
            {
                optionsObjects[option].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Assigning value directly, unlike Reset, raises the dropdown's change event; the data is
        /// written without raising the field's own events.
        /// </summary>
        public void SetAction(int actionId, string actionData)
        {
            actionDropdown.value = actionId;
            if (optionsObjects[actionId] != null)
            {
                optionsObjects[actionId].SetTextWithoutNotify(actionData);
            }
        }

        public void Reset()
        {
            actionDropdown.SetValueWithoutNotify(0);
            foreach (var obj in optionsObjects)
            {
                if (obj == null) continue;
                obj.text = "";
            }
        }

        public string GetOptionValue()
        {
            int current = actionDropdown.value;
            // An action with no field yields an empty string.
            if (optionsObjects[current] == null) return string.Empty;
            return optionsObjects[current].text;
        }

        public int GetSelectedAction() => actionDropdown.value;
    }
}
