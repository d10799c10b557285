using UnityEngine;

namespace UGUIMiniMap
{
    /// <summary>
    /// Marca um campo para ser desenhado como toggle com título opcional.
    /// </summary>
    public class CustomToggleAttribute : PropertyAttribute
    {
        public readonly string title;

        public CustomToggleAttribute()
        {
            // The parameterless form stores an empty title rather than null.
            title = "";
        }

        public CustomToggleAttribute(string _title)
        {
            title = _title;
        }
    }

    /// <summary>
    /// Marca um campo para ser desenhado como seletor de layer.
    /// </summary>
    public class LayerMaskAttribute : PropertyAttribute
    {
    }

    /// <summary>
    /// Desenha um separador com título opcional antes do campo.
    /// </summary>
    public class SeparatorAttribute : PropertyAttribute
    {
        public readonly string title;

        public SeparatorAttribute()
        {
            // As with CustomToggleAttribute, the parameterless form stores an empty title.
            title = "";
        }

        public SeparatorAttribute(string _title)
        {
            title = _title;
        }
    }
}
