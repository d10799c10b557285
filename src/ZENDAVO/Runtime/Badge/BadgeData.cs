using System;

namespace ZENDAVO.Runtime.Badge
{
    /// <summary>
    /// The player's badge state as the server sends it: the selected badge ("CATEGORY_GRADE" or "CATEGORY")
    /// and the grade (0–9) of each category. Field names are the JSON keys.
    /// </summary>
    [Serializable]
    public class BadgeData
    {
        public string selected_badge;
        public int assault_lev;
        public int sniper_lev;
        public int scout_lev;
        public int knife_lev;
        public int elite_lev;
        /// <summary>EXP/GP bonus in percent that the badge grades give (combat mastery).</summary>
        public int exp_bonus;
    }
}
