using UnityEngine;

namespace ZENDAVO.ULogin
{
    /// <summary>
    /// The leaderboard list of the ranking window; the Barracks finds the ranking panel by it.
    /// </summary>
    public class bl_RankingUIPro : MonoBehaviour
    {
    }
}
