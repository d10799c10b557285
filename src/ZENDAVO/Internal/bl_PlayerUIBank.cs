using UnityEngine;

/// <summary>
/// The local player's in-match UI: the canvas its HUD elements live on.
/// </summary>
public class bl_PlayerUIBank : MonoBehaviour
{
    public Canvas PlayerUICanvas;
}
