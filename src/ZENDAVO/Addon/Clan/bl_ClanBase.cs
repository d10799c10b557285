using UnityEngine;

namespace ZENDAVO.Addon.Clan
{
    /// <summary>
    /// Base of the clan UI components.
    /// </summary>
    public abstract class bl_ClanBase : MonoBehaviour
    {
        public static bl_ClanSettings ClanSettings => bl_ClanSettings.Instance;
    }
}
