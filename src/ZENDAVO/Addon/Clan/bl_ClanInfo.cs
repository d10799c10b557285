using System;

namespace ZENDAVO.Addon.Clan
{
    /// <summary>
    /// A clan as the server sends it (the Clan of the signed-in account).
    /// </summary>
    [Serializable]
    public class bl_ClanInfo
    {
        /// <summary>-1 when the account has no clan.</summary>
        public int ID = -1;
        public string Tag = string.Empty;
        public int Score;
        /// <summary>The emblem: background, outline and symbol mark ids (0 or below: none).</summary>
        public int MarkLayer01;
        public int MarkLayer02;
        public int MarkLayer03;
    }
}
