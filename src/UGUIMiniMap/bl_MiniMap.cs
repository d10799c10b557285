using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The map's minimap. Opened full screen it covers the screen, its centre over WorldCenter and its height
/// WorldSize world units, so a click at a screen point indicates the world point under it.
/// </summary>
public class bl_MiniMap : MonoBehaviour, IPointerClickHandler
{
    public Vector3 WorldCenter = Vector3.zero;
    public float WorldSize = 200;

    public bool isFullScreen { get; private set; }
    private Action<Vector3> onIndication;

    /// <summary>Opens the map full screen; the next click on it closes it and calls back with its world point.</summary>
    public void OpenFullScreenAndWaitForIndication(Action<Vector3> callback)
    {
        onIndication = callback;
        isFullScreen = true;
    }

    public void CancelWaiterForIndication()
    {
        onIndication = null;
        isFullScreen = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (onIndication == null) return;
        float scale = WorldSize / Screen.height;
        Vector3 point = WorldCenter + new Vector3((eventData.position.x - Screen.width / 2f) * scale, 0, (eventData.position.y - Screen.height / 2f) * scale);
        Action<Vector3> callback = onIndication;
        CancelWaiterForIndication();
        callback(point);
    }
}
