/*
 * Fills a lobby top bar with season text, the local player's name, level, rank and coin balances,
 * and makes the profile-related labels open the profile panel. Start runs RefreshUI and then
 * HookClickables. Level and rank refresh again whenever the badge sync or the rank manager raises
 * its event, and those events are only listened to while the component is enabled. The name comes
 * from bl_PhotonNetwork, level and rank from the rank manager's current data, and coins from the
 * local user's Coins array.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ZENDAVO.LobbyRedesign
{
    public class bl_LobbyTopBar : MonoBehaviour
    {
        [Header("Season Info (Top Left)")]
        public TextMeshProUGUI seasonLabel;
        public TextMeshProUGUI seasonTypeLabel;

        [Header("Player Info (Top Right)")]
        public TextMeshProUGUI playerNameText;
        public TextMeshProUGUI playerLevelText;
        public TextMeshProUGUI rankNameText;
        public Image rankIcon;

        [Header("Coins (Top Right)")]
        public TextMeshProUGUI creditsText;
        public TextMeshProUGUI lowCoinsText;

        [Header("Season Config")]
        public string currentSeasonName = "SEASON 1: URBAN ASCENT";
        public string seasonType = "F2P";

        void OnEnable()
        {
            // Subscribe to LansaFen badge and rank events
            ZENDAVO.Runtime.Badge.bl_LansaFenBadgeSync.OnBadgesUpdated += HandleBadgesUpdated;
            ZENDAVO.Runtime.Rank.bl_LansaFenRankManager.OnRankDataReceived += HandleRankReceived;
        }

        void OnDisable()
        {
            ZENDAVO.Runtime.Badge.bl_LansaFenBadgeSync.OnBadgesUpdated -= HandleBadgesUpdated;
            ZENDAVO.Runtime.Rank.bl_LansaFenRankManager.OnRankDataReceived -= HandleRankReceived;
        }

        /// <summary>
        /// Both handlers ignore their payload and read CurrentRankData again through RefreshLevel.
        /// </summary>
        private void HandleBadgesUpdated(ZENDAVO.Runtime.Badge.BadgeData data) => RefreshLevel();
        private void HandleRankReceived(ZENDAVO.Runtime.Rank.LansaFenPlayerRankData data) => RefreshLevel();

        void Start()
        {
            RefreshUI();
            HookClickables();
        }

        private void HookClickables()
        {
            // One delegate is shared by all four targets. Removing it before adding keeps a single
            // copy of it on each button.
            UnityEngine.Events.UnityAction openProfile = () =>
            {
                if (bl_LansaFenProfileUI.Instance != null)
                {
                    bl_LansaFenProfileUI.Instance.Toggle();
                }
            };

            if (playerNameText != null)
            {
                // Checked with == null, not ??: in the editor a missing Button comes back as a
                // placeholder that only Unity's == treats as null.
                Button btn = playerNameText.GetComponent<Button>();
                if (btn == null) btn = playerNameText.gameObject.AddComponent<Button>();
                btn.onClick.RemoveListener(openProfile);
                btn.onClick.AddListener(openProfile);
            }

            if (rankIcon != null)
            {
                Button btn = rankIcon.GetComponent<Button>();
                if (btn == null) btn = rankIcon.gameObject.AddComponent<Button>();
                btn.onClick.RemoveListener(openProfile);
                btn.onClick.AddListener(openProfile);
            }

            if (playerLevelText != null)
            {
                Button btn = playerLevelText.GetComponent<Button>();
                if (btn == null) btn = playerLevelText.gameObject.AddComponent<Button>();
                btn.onClick.RemoveListener(openProfile);
                btn.onClick.AddListener(openProfile);
            }

            if (rankNameText != null)
            {
                Button btn = rankNameText.GetComponent<Button>();
                if (btn == null) btn = rankNameText.gameObject.AddComponent<Button>();
                btn.onClick.RemoveListener(openProfile);
                btn.onClick.AddListener(openProfile);
            }
        }

        public void RefreshUI()
        {
            // Refresh Season
            if (seasonLabel != null)
            {
                seasonLabel.text = currentSeasonName;
            }
            if (seasonTypeLabel != null)
            {
                seasonTypeLabel.text = seasonType;
            }

            // Refresh Player Name
            string player = "PLAYER";
            // Falls back to "PLAYER" when disconnected, when there is no local player, or when the
            // nickname is null. Otherwise the nickname is shown in uppercase.
            if (bl_PhotonNetwork.IsConnected && bl_PhotonNetwork.LocalPlayer != null)
            {
                player = bl_PhotonNetwork.LocalPlayer.NickName?.ToUpper() ?? "PLAYER";
            }

            if (playerNameText != null)
            {
                playerNameText.text = player;
            }

            // Refresh Level/Rank String
            RefreshLevel();

            // Refresh Coins
            RefreshCoins();
        }

        private void RefreshLevel()
        {
            ZENDAVO.Runtime.Rank.LansaFenPlayerRankData rank = ZENDAVO.Runtime.Rank.bl_LansaFenRankManager.Instance?.CurrentRankData;
            // With no rank data, the level and rank labels keep whatever text they already had.
            if (rank == null) return;
            if (playerLevelText != null)
            {
                playerLevelText.text = "LEVEL " + rank.level;
            }
            if (rankNameText != null)
            {
                rankNameText.text = rank.rank_name.ToUpper();
            }
        }

        /// <summary>
        /// Coins are read only through RefreshUI; the rank and badge events refresh level and rank,
        /// not coins.
        /// </summary>
        private void RefreshCoins()
        {
            bl_DataBase db = bl_DataBase.Instance;
            // Index 0 is shown as credits and index 1 as low-coins, each guarded by the array
            // length. For example, Coins {12500, 40} shows "12,500 CREDITS" and "40 LOW-COINS",
            // grouped by the current culture.
            if (db != null && db.LocalUser != null)
            {
                // Credits [0]
                if (creditsText != null && db.LocalUser.Coins.Length > 0)
                {
                    int cr = db.LocalUser.Coins[0];
                    creditsText.text = $"{cr:N0} CREDITS";
                }

                // Low-Coins [1]
                if (lowCoinsText != null && db.LocalUser.Coins.Length > 1)
                {
                    int lc = db.LocalUser.Coins[1];
                    lowCoinsText.text = $"{lc:N0} LOW-COINS";
                }
            }
        }
    }
}
