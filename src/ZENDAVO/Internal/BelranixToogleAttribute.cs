using UnityEngine;

/// <summary>
/// Draws a bool field as a toggle in the inspector; the float is the space left above it.
/// </summary>
public class BelranixToogleAttribute : PropertyAttribute
{
    public float Space;

    public BelranixToogleAttribute() { }

    public BelranixToogleAttribute(float space)
    {
        Space = space;
    }
}
