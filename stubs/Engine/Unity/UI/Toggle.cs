// Stand-in for the Unity engine (UI): Toggle flips isOn when clicked while active and interactable, raising
// onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn { get { return on; } set { Set(value, true); } }

        /// <summary>
        /// Unlike Unity, there is no checkmark fade and no ToggleGroup rule here: only the value
        /// changes and onValueChanged fires.
        /// </summary>
        void Set(bool value, bool sendCallback)
        {
            if (on == value) return;
            on = value;
            if (sendCallback) onValueChanged.Invoke(on);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }
}
