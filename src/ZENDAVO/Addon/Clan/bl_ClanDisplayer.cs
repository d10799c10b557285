using TMPro;
using UnityEngine;

namespace ZENDAVO.Addon.Clan
{
    /// <summary>
    /// The clan shown in the clan UI: the signed-in user's clan, with its emblem and tag, shown again
    /// whenever the user's data comes from the server (sign-in, a clan bought).
    /// </summary>
    public class bl_ClanDisplayer : MonoBehaviour
    {
        public static bl_ClanDisplayer Instance { get; private set; }

        /// <summary>The clan shown; null when the user has none.</summary>
        public bl_ClanInfo DisplayingClan { get; private set; }

        [SerializeField] private bl_ClanMarkUI markUI = null;
        [SerializeField] private TextMeshProUGUI tagText = null;

        private void OnEnable()
        {
            Instance = this;
            bl_DataBase.OnUpdateData += OnUpdateData;
            if (bl_DataBase.IsUserLogged) OnUpdateData(bl_DataBase.Instance.LocalUser);
        }

        private void OnDisable()
        {
            bl_DataBase.OnUpdateData -= OnUpdateData;
            if (Instance == this) Instance = null;
        }

        private void OnUpdateData(LoginUserInfo user)
        {
            bl_ClanInfo clan = user.Clan;
            DisplayingClan = clan != null && clan.ID > 0 ? clan : null;
            if (markUI != null) markUI.SetClan(DisplayingClan);
            if (tagText != null) tagText.text = DisplayingClan != null ? $"[{DisplayingClan.Tag}]" : "SEM CLÃ";
        }
    }
}
