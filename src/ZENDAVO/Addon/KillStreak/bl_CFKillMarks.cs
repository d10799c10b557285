using UnityEngine;

namespace ZENDAVO.Addon.KillStreak
{
    /// <summary>
    /// The kill marks shown for a streak; the kill-streak handler adds it to its object when the scene has none.
    /// </summary>
    public class bl_CFKillMarks : MonoBehaviour
    {
    }
}
