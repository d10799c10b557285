using UnityEngine;

/// <summary>
/// The marker of an object on the minimap; shown or hidden by whoever reveals it (an enemy's shows during a UAV).
/// </summary>
public class bl_MiniMapItem : MonoBehaviour
{
    public bool IsVisible { get; private set; }

    public void ShowItem()
    {
        IsVisible = true;
    }

    public void HideItem()
    {
        IsVisible = false;
    }
}
