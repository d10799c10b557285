using UnityEngine;

/// <summary>
/// A world marker on the HUD that stays at the screen's edge when its point is off screen; shown while enabled.
/// </summary>
public class bl_ClampIcon : MonoBehaviour
{
}
