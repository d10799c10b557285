using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ZENDAVO.Addons.Competitive
{
    /// <summary>
    /// ============================================================
    ///  bl_CompetitiveSeason.cs
    ///  Gerencia o ciclo de temporadas do sistema competitivo.
    ///
    ///  ARQUITETURA: Monitora a virada de temporada ao logar:
    ///   - Verifica se a temporada da conta (metadados) é diferente da atual.
    ///   - Aplica Soft Reset aos pontos do jogador e salva os metadados no novo login.
    ///   - Consulta e resgata recompensas da temporada via API PHP.
    /// ============================================================
    /// </summary>
    public class bl_CompetitiveSeason : MonoBehaviour
    {
        private static bl_CompetitiveSeason _instance;
        public static bl_CompetitiveSeason Instance
        {
            get
            {
                // Falls back to a scene search when accessed before Awake has run.
                if (_instance == null)
                    _instance = FindObjectOfType<bl_CompetitiveSeason>();
                return _instance;
            }
        }

        [Header("── TEMPORADA ATUAL ─────────────────────────")]
        [Tooltip("Número da temporada atual. Deve bater com o valor no banco de dados.")]
        public int      currentSeason      = 1;
        [Tooltip("URL do PHP que retorna o número atual da temporada e entrega recompensas.")]
        public string   seasonApiUrl       = "https://seusite.com/api/bl_CompSeason.php";

        [Header("── SOFT RESET ───────────────────────────────")]
        [Tooltip("% dos pontos que o jogador MANTÉM após o reset (ex: 0.6 = mantém 60%).")]
        [Range(0f, 1f)]
        public float    pointsRetainRatio  = 0.6f;

        [Header("── UI ───────────────────────────────────────")]
        public GameObject seasonBanner;
        public TextMeshProUGUI seasonLabel;
        public TextMeshProUGUI rewardStatusText;
        public Button collectRewardButton;

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                // The first instance survives scene loads; later copies are destroyed in Awake.
                DontDestroyOnLoad(gameObject);
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            StartCoroutine(CheckSeasonChange());
        }

        // ─── Ciclo de Temporada ───────────────────────────────────────────────

        private IEnumerator CheckSeasonChange()
        {
            // Aguarda o login concluir
            float timeout = 10f;
            // Polls once per frame for up to 10 seconds of frame time; if login is still pending
            // after that, nothing in this cycle runs.
            while (!bl_DataBase.IsUserLogged && timeout > 0f)
            {
                timeout -= Time.deltaTime;
                yield return null;
            }

            // Without a logged user the season check, reset and reward query are all skipped for
            // this session.
            if (!bl_DataBase.IsUserLogged) yield break;

            // The season is kept with the account, so each account is reset once a season on any
            // device. A missing one (0) reads as the configured season, so an account's first login
            // is no new season; the account keeps that season to tell the next one.
            var raw = bl_DataBase.Instance.LocalUser.metaData.rawData;
            int lastKnownSeason = raw.CompSeason > 0 ? raw.CompSeason : currentSeason;
            if (raw.CompSeason <= 0) { raw.CompSeason = currentSeason; bl_DataBase.Instance.SaveUserMetaData(null); }

            // Atualiza label da temporada
            if (seasonLabel != null)
                seasonLabel.text = $"TEMPORADA {currentSeason}";

            // Only a strictly higher configured season triggers the reset; lowering currentSeason
            // below the stored value never resets again until it climbs past it.
            if (lastKnownSeason < currentSeason)
            {
                // NOVA TEMPORADA DETECTADA: Aplica Soft Reset E busca recompensas da passada
                yield return StartCoroutine(ApplySoftReset());

                // Salva que já processou esta temporada para não resetar novamente
                raw.CompSeason = currentSeason;
                bl_DataBase.Instance.SaveUserMetaData(null);

                // Consulta se existe recompensa retroativa da temporada que acabou
                yield return StartCoroutine(FetchSeasonRewards());
            }
            else
            {
                // Mesma temporada — apenas verifica se há recompensa pendente
                yield return StartCoroutine(FetchSeasonRewards());
            }
        }

        /// <summary>
        /// Reduz os pontos competitivos do jogador proporcionalmente
        /// quando uma nova temporada começa.
        /// </summary>
        private IEnumerator ApplySoftReset()
        {
            var user  = bl_DataBase.Instance.LocalUser;
            int oldPts = user.metaData.rawData.CompPoints;
            // Rounds to nearest; with ratio 0.6, 1250 points become 750 and 5 points become 3.
            int newPts = Mathf.RoundToInt(oldPts * pointsRetainRatio);

            user.metaData.rawData.CompPoints = newPts;
            user.metaData.rawData.CompWins   = 0;
            user.metaData.rawData.CompLosses = 0;
            user.metaData.rawData.CompPlaced = false;
            // Clears wins, losses, placement and history together, so the player must place again
            // in the new season.
            user.metaData.rawData.CompHistory = new List<string>();

            // Passes no callback, so the coroutine continues without waiting for the save result.
            bl_DataBase.Instance.SaveUserMetaData(null);

            Debug.Log($"[Season {currentSeason}] Soft Reset aplicado. {oldPts} → {newPts} pts ({pointsRetainRatio * 100f:0}% mantidos).");

            if (seasonBanner != null)
            {
                seasonBanner.SetActive(true);
                // The banner is shown and hidden inside the reset, which delays the marker save
                // and reward query by these 5 seconds.
                yield return new WaitForSeconds(5f);
                seasonBanner.SetActive(false);
            }
        }

        /// <summary>
        /// Consulta a API para ver se existe alguma recompensa pendente
        /// de uma temporada anterior para este jogador.
        /// </summary>
        private IEnumerator FetchSeasonRewards()
        {
            // An empty URL silently disables reward lookups; ClaimSeasonReward has no such guard.
            if (string.IsNullOrEmpty(seasonApiUrl))
            {
                yield break;
            }

            WWWForm form = new WWWForm();
            form.AddField("action", "check_rewards");
            form.AddField("userID", bl_DataBase.Instance.LocalUser.ID);
            form.AddField("season", currentSeason);
            form.AddField("hash",   bl_DataBase.Instance.GetUserToken());

            using (UnityWebRequest w = UnityWebRequest.Post(seasonApiUrl, form))
            {
                yield return w.SendWebRequest();

                if (bl_UtilityHelper.IsNetworkError(w))
                {
                    Debug.LogWarning("[Season] Falha ao verificar recompensas: " + w.error);
                    yield break;
                }

                string response = w.downloadHandler.text;

                // Matches by substring, so the order matters: a response containing both tokens is
                // treated as pending.
                if (response.Contains("reward_pending"))
                {
                    // Tem recompensa! Mostra botão de coletar
                    if (collectRewardButton != null)
                        collectRewardButton.gameObject.SetActive(true);

                    if (rewardStatusText != null)
                        rewardStatusText.text = "🏆 VOCÊ TEM UMA RECOMPENSA SAZONAL!";
                }
                else if (response.Contains("reward_collected"))
                {
                    if (collectRewardButton != null)
                        collectRewardButton.gameObject.SetActive(false);

                    if (rewardStatusText != null)
                        rewardStatusText.text = "✅ Recompensa da temporada coletada.";
                }
                else
                {
                    if (rewardStatusText != null)
                        rewardStatusText.text = "Sem recompensas pendentes.";
                }
            }
        }

        /// <summary>
        /// Chamado pelo botão "RESGATAR RECOMPENSA SAZONAL" no menu.
        /// </summary>
        public void CollectReward()
        {
            StartCoroutine(ClaimSeasonReward());
        }

        private IEnumerator ClaimSeasonReward()
        {
            WWWForm form = new WWWForm();
            form.AddField("action", "claim_reward");
            form.AddField("userID", bl_DataBase.Instance.LocalUser.ID);
            form.AddField("season", currentSeason);
            form.AddField("hash",   bl_DataBase.Instance.GetUserToken());

            using (UnityWebRequest w = UnityWebRequest.Post(seasonApiUrl, form))
            {
                yield return w.SendWebRequest();

                if (bl_UtilityHelper.IsNetworkError(w)) yield break;

                string response = w.downloadHandler.text;

                // Any response containing "done" counts as success; anything else leaves the
                // button and text unchanged.
                if (response.Contains("done"))
                {
                    if (rewardStatusText != null)
                        rewardStatusText.text = "✅ Recompensa Coletada! Verifique seu inventário.";

                    if (collectRewardButton != null)
                        collectRewardButton.gameObject.SetActive(false);

                    Debug.Log("[Season] Recompensa coletada com sucesso!");
                }
            }
        }
    }
}
