using UnityEngine;

/// <summary>
/// Draws a bool field as a toggle in the inspector; spacing is the gap above it.
/// </summary>
public class BelranixToogleAttribute : PropertyAttribute
{
    public readonly float spacing;

    public BelranixToogleAttribute()
    {
    }

    public BelranixToogleAttribute(float spacing)
    {
        this.spacing = spacing;
    }
}
