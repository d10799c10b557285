using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The marker of an object on the minimap; shown or hidden by whoever reveals it (an enemy's shows during a UAV).
/// </summary>
public class bl_MiniMapItem : MonoBehaviour
{
    public bool IsVisible { get; private set; }
    private GameObject marker;

    void Awake()
    {
        // The marker is an icon on the map's minimap, hidden until shown; a map without a minimap has none.
        var miniMap = bl_MiniMapUtils.GetMiniMap();
        if (miniMap == null) return;
        marker = new GameObject(name + " Marker", typeof(RectTransform), typeof(Image));
        marker.transform.SetParent(miniMap.transform, false);
        marker.SetActive(false);
    }

    public void ShowItem()
    {
        IsVisible = true;
        if (marker != null) marker.SetActive(true);
    }

    public void HideItem()
    {
        IsVisible = false;
        if (marker != null) marker.SetActive(false);
    }

    void OnDestroy()
    {
        if (marker != null) Destroy(marker);
    }
}
