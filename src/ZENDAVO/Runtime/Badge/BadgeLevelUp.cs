using System;

namespace ZENDAVO.Runtime.Badge
{
    /// <summary>
    /// A grade gained in a badge sync: the category, the new grade's name (e.g. "B1") and the coins it paid.
    /// </summary>
    [Serializable]
    public class BadgeLevelUp
    {
        public string category;
        public string grade;
        public int coins_bonus;
    }
}
