using UnityEngine;

namespace ZENDAVO.Addon.Clan
{
    /// <summary>
    /// The clan members list of the clan window; the Barracks finds the clan UI by it.
    /// </summary>
    public class bl_MembersWindow : MonoBehaviour
    {
    }
}
