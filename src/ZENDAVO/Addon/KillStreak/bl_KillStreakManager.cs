using UnityEngine;

namespace ZENDAVO.Addon.KillStreak
{
    /// <summary>
    /// The kill announcer of the match HUD, found by bl_KillNotifierUtils.GetManager.
    /// </summary>
    public class bl_KillStreakManager : MonoBehaviour
    {
    }
}
