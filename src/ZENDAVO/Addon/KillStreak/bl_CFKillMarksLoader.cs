using UnityEngine;

namespace ZENDAVO.Addon.KillStreak
{
    /// <summary>
    /// Loads the kill marks; added by the kill-streak handler together with bl_CFKillMarks.
    /// </summary>
    public class bl_CFKillMarksLoader : MonoBehaviour
    {
    }
}
