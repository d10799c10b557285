using UnityEngine;

/// <summary>
/// Draws a list field as a reorderable list in the inspector.
/// </summary>
public class ReorderableAttribute : PropertyAttribute
{
}
