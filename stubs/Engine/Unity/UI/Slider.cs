// Stand-in for the Unity engine (UI): Slider keeps its value within 0..maxValue and raises onValueChanged when it
// changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        const float min = 0f;
        float current, max = 1f;
        SliderEvent changed = new SliderEvent();

        public SliderEvent onValueChanged { get { return changed; } set { changed = value; } }
        /// <summary>The rect whose image shows the value (its anchors follow it in Unity; nothing is drawn here).</summary>
        public RectTransform fillRect { get; set; }
        public float maxValue { get { return max; } set { if (max == value) return; max = value; Set(current); } }
        public float value { get { return current; } set { Set(value); } }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, min, max);
            if (current == v) return;
            current = v;
            changed.Invoke(v);
        }
    }
}
