#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;

namespace ZENDAVOEditor
{
    public class ZENDAVOCoinIDAttribute : PropertyAttribute
    {

    }

    public class ScriptableDrawerAttribute : PropertyAttribute
    {

    }

    public class SpritePreviewAttribute : PropertyAttribute
    {
        public float Height { get; set; }
        public bool AutoScale { get; set; }
        public float Width { get; set; } = -1;

        public SpritePreviewAttribute()
        {

        }

        public SpritePreviewAttribute(float height, bool autoScale = false)
        {
            Height = height;
            AutoScale = autoScale;
        }
    }
}
