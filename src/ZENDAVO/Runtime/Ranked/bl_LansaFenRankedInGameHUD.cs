/*
 * Keeps a small rank badge on screen during a match, showing the local player's medal icon, title
 * and ranked score. It reads cached data from the ranked manager or asks the manager to fetch it,
 * and it redraws on the manager's data and match-synced events. It hides itself at round end or
 * whenever the match state leaves Playing. Because hiding deactivates its own GameObject, only the
 * spawn subscription stays attached, and a local spawn shows the badge again and refreshes it.
 */
using ZENDAVO.Runtime.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Runtime.Ranked
{
    /// <summary>
    /// LansaFen Ranked — HUD persistente de Rank durante a partida.
    /// </summary>
    public class bl_LansaFenRankedInGameHUD : MonoBehaviour
    {
        public Image RankIconImage;
        public TextMeshProUGUI RankTitleText;
        public TextMeshProUGUI RankScoreText;

        // The spawn shows the badge again after it hid itself (SetActive(false)), so that one
        // subscription lives from Awake to OnDestroy instead of only while enabled.
        private void Awake()
        {
            bl_EventHandler.onLocalPlayerSpawn += OnPlayerSpawn;
        }

        private void OnDestroy()
        {
            bl_EventHandler.onLocalPlayerSpawn -= OnPlayerSpawn;
        }

        /// <summary>
        /// These handlers are attached only while the badge is active, so events raised while it is
        /// hidden are missed; the Refresh on spawn catches up from the manager's cached data.
        /// </summary>
        private void OnEnable()
        {
            bl_LansaFenRankedManager.OnRankedDataReceived += UpdateHUD;
            bl_LansaFenRankedManager.OnRankedMatchSynced += HandleMatchSynced;
            bl_EventHandler.onRoundEnd += OnRoundEnd;
        }

        private void OnDisable()
        {
            bl_LansaFenRankedManager.OnRankedDataReceived -= UpdateHUD;
            bl_LansaFenRankedManager.OnRankedMatchSynced -= HandleMatchSynced;
            bl_EventHandler.onRoundEnd -= OnRoundEnd;
        }

        private void Start()
        {
            Refresh();
        }

        private void Update()
        {
            // Esconde instantaneamente se a partida deixar de estar ativa
            if (bl_GameManager.Instance != null && bl_GameManager.Instance.GameMatchState != MatchState.Playing)
            {
                // With no GameManager instance the check is skipped and the badge stays as it is.
                if (gameObject.activeSelf)
                    gameObject.SetActive(false);
            }
        }

        private void OnRoundEnd()
        {
            gameObject.SetActive(false);
        }

        private void OnPlayerSpawn()
        {
            gameObject.SetActive(true);
            Refresh();
        }

        /// <summary>
        /// Uses the manager's CurrentRanked when present. Otherwise it asks for a fetch with the
        /// saved user id (0 when none was stored) and the network nickname, but only when at least
        /// one of them is usable. UpdateHUD is subscribed to OnRankedDataReceived, so the badge
        /// fills in when that event fires while the badge is active.
        /// </summary>
        public void Refresh()
        {
            if (bl_LansaFenRankedManager.Instance != null && bl_LansaFenRankedManager.Instance.CurrentRanked != null)
            {
                UpdateHUD(bl_LansaFenRankedManager.Instance.CurrentRanked);
            }
            else
            {
                int userId = PlayerPrefs.GetInt("lansafen_user_id", 0);
                string nick = bl_PhotonNetwork.NickName;
                if (bl_LansaFenRankedManager.Instance != null && (userId > 0 || !string.IsNullOrEmpty(nick)))
                {
                    bl_LansaFenRankedManager.Instance.FetchPlayerRanked(userId, nick);
                }
            }
        }

        /// <summary>
        /// Null data is ignored. A null sprite leaves the previous icon in place instead of hiding
        /// it.
        /// </summary>
        public void UpdateHUD(LansaFenPlayerRankedData data)
        {
            if (data == null) return;

            if (RankIconImage != null && bl_LansaFenRankedManager.Instance != null)
            {
                Sprite sprite = bl_LansaFenRankedManager.Instance.GetRankedSprite(data.medal_id);
                if (sprite != null)
                {
                    RankIconImage.sprite = sprite;
                    RankIconImage.color = Color.white;
                    RankIconImage.enabled = true;
                }
            }

            if (RankTitleText != null)
            {
                // Here calibration progress comes straight from placement_done, while
                // HandleMatchSynced derives it as 5 minus placement_left.
                RankTitleText.text = data.is_calibrating ? $"CALIBRANDO ({data.placement_done}/5)" : data.medal_name.ToUpper();
                // data.color is parsed as an HTML colour string; a value that fails to parse falls
                // back to the same gold tone used for the end-game title.
                if (ColorUtility.TryParseHtmlString(data.color, out Color parsed))
                {
                    RankTitleText.color = parsed;
                }
                else
                {
                    RankTitleText.color = new Color(1f, 0.75f, 0f);
                }
            }

            if (RankScoreText != null)
            {
                RankScoreText.text = $"{data.rank_score} RP";
            }
        }

        /// <summary>
        /// Updates the badge from a sync result without waiting for a new data fetch; for example,
        /// a placement_left of 1 shows "CALIBRANDO (4/5)".
        /// </summary>
        private void HandleMatchSynced(LansaFenRankedSyncResponse res)
        {
            if (RankTitleText != null)
            {
                RankTitleText.text = res.is_calibrating ? $"CALIBRANDO ({5 - res.placement_left}/5)" : res.new_medal_name.ToUpper();
            }
            if (RankScoreText != null)
            {
                RankScoreText.text = $"{res.new_score} RP";
            }
            if (RankIconImage != null && bl_LansaFenRankedManager.Instance != null)
            {
                Sprite sprite = bl_LansaFenRankedManager.Instance.GetRankedSprite(res.new_medal);
                if (sprite != null)
                {
                    RankIconImage.sprite = sprite;
                    RankIconImage.color = Color.white;
                    RankIconImage.enabled = true;
                }
            }
        }
    }
}
