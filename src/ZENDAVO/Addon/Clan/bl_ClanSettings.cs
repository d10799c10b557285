using UnityEngine;

namespace ZENDAVO.Addon.Clan
{
    /// <summary>
    /// Settings of the clan system, the asset Resources/ClanSystem/ClanSettings.
    /// </summary>
    public class bl_ClanSettings : ScriptableObject
    {
        /// <summary>Price of a new clan in each coin type (index = coin ID); 0 or below: not sold for that coin.</summary>
        public int[] clanCreationPrice = new int[0];

        public static bl_ClanSettings Instance => Resources.Load<bl_ClanSettings>("ClanSystem/ClanSettings");
    }
}
