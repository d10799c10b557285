/*
 * Keeps a player's ranked record (wins, losses, points and placement) and turns match outcomes
 * into point changes, promotions and coin rewards. When a round that ends the match fires, the
 * master client decides the win and the performance bonus for each player in a ranked room. It
 * applies its own result directly and sends every other player theirs by RPC, and each client then
 * runs ProcessMatchResult on its own record. The record lives in bl_DataBase user metadata when a
 * user is logged in and in PlayerPrefs otherwise, and every getter reads from the same source.
 * Leaving a ranked room before the match is marked finished counts as abandonment and is charged a
 * penalty.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine;

namespace ZENDAVO.Addons.Competitive
{
    /// <summary>
    /// Sistema de Ranked Competitivo.
    /// </summary>
    public class bl_CompetitiveManager : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Falls back to a scene search when no instance has registered yet; it can still return
        /// null, which callers such as the leaderboard check for.
        /// </summary>
        public static bl_CompetitiveManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<bl_CompetitiveManager>();
                return _instance;
            }
        }
        private static bl_CompetitiveManager _instance;

        [Header("── RANKS ─────────────────────────────────────")]
        [Tooltip("Nomes de cada faixa, da mais baixa à Predador")]
        public string[] rankNames = new string[]
        {
            "Não Classificado", "Bronze", "Prata", "Ouro", "Platina",
            "Diamante", "Mestre", "Grão-Mestre", "Predador"
        };

        [Tooltip("Pontos mínimos para atingir cada faixa (mesma ordem de rankNames)")]
        public int[] rankThresholds = new int[]
        {
            0, 100, 300, 600, 1000, 1500, 2100, 2800, 3600
        };

        [Tooltip("Sprite de insígnia de cada faixa (mesma ordem de rankNames)")]
        public Sprite[] rankIcons;

        [Header("── PONTUAÇÃO BASE ────────────────────────────")]
        [Tooltip("Pontos ganhos por vitória")]
        public int baseWinPoints = 20;

        [Tooltip("Pontos perdidos por derrota")]
        public int baseLossPoints = 15;

        [Tooltip("Pontos perdidos por abandonar a partida (muito forte)")]
        public int abandonPenalty = 30;

        [Tooltip("Minutos de suspensão da fila ranqueada ao abandonar")]
        public int abandonBanMinutes = 30;

        [Tooltip("Bônus máximo por performance (K/D/MVP)")]
        public int maxPerformanceBonus = 15;

        [Header("── CLASSIFICATÓRIAS ──────────────────────────")]
        [Tooltip("Vitórias necessárias para concluir as classificatórias e receber rank inicial")]
        public int placementVictoriesRequired = 5;

        [Header("── MODO COMPETITIVO ──────────────────────────")]
        [Tooltip("Quais Game Modes são considerados competitivos")]
        public List<GameMode> competitiveGameModes = new List<GameMode>()
        {
            GameMode.SND
        };

        [Header("── RECOMPENSAS POR VITÓRIA ──────────────────")]
        public int coinRewardPerWin = 50;
        public int coinIdToReward = 0;

        [Header("── RECOMPENSAS SAZONAIS ────────────────────")]
        public bool enableSeasonalRewards = true;
        [Tooltip("Coins para os Top 100 ao final da temporada")]
        public int top100SeasonalCoins = 5000;
        [Tooltip("ID do item/weapon exclusivo para Top 10 (-1 = desativado)")]
        public int top10WeaponRewardID = -1;

        /// <summary>
        /// Keys for the PlayerPrefs record used when no user is logged in; placement is stored as 1
        /// or 0.
        /// </summary>
        private const string PP_WINS = "Comp_Wins";
        private const string PP_LOSSES = "Comp_Losses";
        private const string PP_POINTS = "Comp_Points";
        private const string PP_PLACED = "Comp_Placed";

        /// <summary>
        /// Snapshot of the latest result for UI to read; ProcessMatchResult resets them at its
        /// start, while OnLeftRoom sets only the points change and the win flag.
        /// </summary>
        public int lastPointsChange { get; private set; } = 0;
        public bool lastMatchWon { get; private set; } = false;
        public int lastCoinsEarned { get; private set; } = 0;
        public bool lastWasPromotion { get; private set; } = false;
        public bool lastWasRelegation { get; private set; } = false;

        /// <summary>
        /// Set by a match-ending round so the OnLeftRoom that follows is not charged as
        /// abandonment; that OnLeftRoom resets it.
        /// </summary>
        private bool _matchFinished = false;
        /// <summary>
        /// Captured while still in the room, because OnLeftRoom runs after the room has been left.
        /// </summary>
        private bool _inRankedRoom = false;

        /// <summary>
        /// The first instance persists across scene loads and later copies destroy themselves, so
        /// only one object listens for round ends and room callbacks.
        /// </summary>
        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
                return;
            }
        }

        public override void OnEnable()
        {
            // The base call registers the Photon callbacks; without it OnJoinedRoom and OnLeftRoom
            // never fire.
            base.OnEnable();
            bl_EventHandler.onRoundEnd += OnRoundEnd;
            // Covers being enabled while already inside a room.
            _inRankedRoom = IsCurrentRoomRanked();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            bl_EventHandler.onRoundEnd -= OnRoundEnd;
        }

        public override void OnJoinedRoom()
        {
            base.OnJoinedRoom();
            _inRankedRoom = IsCurrentRoomRanked();
        }

        /// <summary>
        /// Rounds that do not end the match are ignored.
        /// </summary>
        private void OnRoundEnd()
        {
            if (!bl_RankedGamemodeController.RoundEndEndsMatch) return;
            // Set on every client before the master and ranked checks, so every client, not only
            // the master, skips the abandonment penalty when leaving afterwards.
            _matchFinished = true;

            if (PhotonNetwork.CurrentRoom == null) return;
            if (!IsCurrentRoomRanked()) return;
            if (!PhotonNetwork.IsMasterClient) return;

            GameMode mode = PhotonNetwork.CurrentRoom.GetGameMode();

            // Results come entirely from the master's view of the room; each player is then told
            // their own result by a targeted RPC.
            foreach (Player player in PhotonNetwork.PlayerList)
            {
                bool isWinner = CheckIfPlayerWon(player, mode);
                int bonus = CalculatePerformanceBonusForPlayer(player);

                if (player.IsLocal)
                {
                    ProcessMatchResult(isWinner, bonus);
                }
                else
                {
                    // The string must match the RPC method name exactly.
                    photonView.RPC("RPC_ReceiveMatchResult", player, isWinner, bonus);
                }
            }
        }

        [PunRPC]
        private void RPC_ReceiveMatchResult(bool isWinner, int performanceBonus, PhotonMessageInfo info)
        {
            // Results are accepted only from the current master, and only when the receiver's own
            // room is ranked.
            if (info.Sender == null || !info.Sender.IsMasterClient) return;
            if (!IsCurrentRoomRanked()) return;

            // The bonus is clamped again so a received value stays within 0..maxPerformanceBonus.
            ProcessMatchResult(isWinner, Mathf.Clamp(performanceBonus, 0, maxPerformanceBonus));
        }

        /// <summary>
        /// In team modes a tied score returns false for both teams, so both sides take a loss;
        /// modes not listed here also always count as a loss. In DM only the player returned as
        /// highest scorer wins.
        /// </summary>
        private bool CheckIfPlayerWon(Player player, GameMode mode)
        {
            switch (mode)
            {
                case GameMode.TDM:
                case GameMode.CP:
                case GameMode.GUN:
                case GameMode.SND:
                case GameMode.MF:
                    {
                        Team team = player.GetPlayerTeam();
                        int scoreA = PhotonNetwork.CurrentRoom.GetRoomScore(Team.Alpha);
                        int scoreB = PhotonNetwork.CurrentRoom.GetRoomScore(Team.Beta);
                        if (team == Team.Alpha && scoreA > scoreB) return true;
                        if (team == Team.Beta && scoreB > scoreA) return true;
                        return false;
                    }
                case GameMode.DM:
                    {
                        Player winner = PhotonNetwork.PlayerList.GetPlayerWithHighestScore();
                        return winner != null && winner.ActorNumber == player.ActorNumber;
                    }
            }
            return false;
        }

        /// <summary>
        /// Calcula o bônus de análise de performance do jogador baseado em suas estatísticas na partida.
        /// </summary>
        private int CalculatePerformanceBonusForPlayer(Player player)
        {
            // Example: 12 kills, 4 deaths and the room's top score give floor(12/5) = 2, plus 4
            // for a K/D of 3.0, plus 5 for MVP, for 11, under the cap of 15.
            int bonus = 0;
            int kills = player.CustomProperties.ContainsKey("Kills") ? (int)player.CustomProperties["Kills"] : 0;
            int deaths = player.CustomProperties.ContainsKey("Deaths") ? (int)player.CustomProperties["Deaths"] : 0;
            int actualScore = player.CustomProperties.ContainsKey("Score") ? (int)player.CustomProperties["Score"] : 0;

            bonus += Mathf.FloorToInt(kills / 5f);

            // With no deaths the kill count itself is the ratio, so 3 kills and 0 deaths already
            // earn the top K/D step.
            float kd = deaths > 0 ? (float)kills / deaths : kills;
            if (kd >= 3f) bonus += 4;
            else if (kd >= 2f) bonus += 2;
            else if (kd >= 1.5f) bonus += 1;

            // MVP is the highest scorer across the whole room, regardless of team.
            Player mvp = PhotonNetwork.PlayerList.GetPlayerWithHighestScore();
            if (mvp != null && mvp.ActorNumber == player.ActorNumber)
                bonus += 5;

            return Mathf.Clamp(bonus, 0, maxPerformanceBonus);
        }

        /// <summary>
        /// Processa resultado do combate, atualiza estatísticas no banco ZENDAVO e premia com moedas.
        /// </summary>
        public void ProcessMatchResult(bool isWinner, int performanceBonus = 0)
        {
            // Decided once so the record is read from and written back to the same store.
            bool useCloud = bl_DataBase.IsUserLogged;

            int wins = useCloud
                ? bl_DataBase.Instance.LocalUser.metaData.rawData.CompWins
                : PlayerPrefs.GetInt(PP_WINS, 0);
            int losses = useCloud
                ? bl_DataBase.Instance.LocalUser.metaData.rawData.CompLosses
                : PlayerPrefs.GetInt(PP_LOSSES, 0);
            int pts = useCloud
                ? bl_DataBase.Instance.LocalUser.metaData.rawData.CompPoints
                : PlayerPrefs.GetInt(PP_POINTS, 0);
            bool placed = useCloud
                ? bl_DataBase.Instance.LocalUser.metaData.rawData.CompPlaced
                : PlayerPrefs.GetInt(PP_PLACED, 0) == 1;

            // Taken before any change so promotion and relegation can be detected afterwards.
            int prevRankIndex = GetRankIndexFromPoints(pts);

            lastMatchWon = isWinner;
            lastCoinsEarned = 0;
            lastWasPromotion = false;
            lastWasRelegation = false;

            if (isWinner)
            {
                wins++;
                lastPointsChange = baseWinPoints + performanceBonus;
                pts += lastPointsChange;

                if (useCloud && coinRewardPerWin > 0)
                {
                    lastCoinsEarned = coinRewardPerWin + (performanceBonus * 2);
                    bl_DataBase.Instance.SaveNewCoins(lastCoinsEarned, coinIdToReward);
                }
            }
            else
            {
                losses++;
                lastPointsChange = -baseLossPoints;
                pts += lastPointsChange;
            }

            // Runs once, since placed then stays true. Reaching 5 wins with 2 losses adds 50 − 10
            // = 40 points; a negative result adds nothing, though the log still prints the raw
            // value.
            if (!placed && wins >= placementVictoriesRequired)
            {
                placed = true;
                int placementBonus = (wins * 10) - (losses * 5);
                pts += Mathf.Max(0, placementBonus);
                Debug.Log($"[Competitive] ✅ Classificatória concluída! Bônus: +{placementBonus} pts");
            }

            // A 15-point loss on 10 points leaves 0, not −5.
            pts = Mathf.Max(0, pts);

            // Indices are compared after the placement bonus, so a bonus that crosses a threshold
            // also counts as a promotion.
            int newRankIndex = GetRankIndexFromPoints(pts);
            if (newRankIndex > prevRankIndex) lastWasPromotion = true;
            if (newRankIndex < prevRankIndex) lastWasRelegation = true;

            if (useCloud)
            {
                bl_DataBase.Instance.LocalUser.metaData.rawData.CompWins = wins;
                bl_DataBase.Instance.LocalUser.metaData.rawData.CompLosses = losses;
                bl_DataBase.Instance.LocalUser.metaData.rawData.CompPoints = pts;
                bl_DataBase.Instance.LocalUser.metaData.rawData.CompPlaced = placed;

                var history = bl_DataBase.Instance.LocalUser.metaData.rawData.CompHistory;
                if (history == null) history = new List<string>();

                string sign = lastPointsChange >= 0 ? "+" : "";
                string modeName = PhotonNetwork.CurrentRoom != null &&
                            PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("rGm")
                    ? ((GameMode)PhotonNetwork.CurrentRoom.CustomProperties["rGm"]).ToString()
                    : "SND";

                // Entries read like "W|+27|<day/month/year time>|SND"; once there are more than
                // 10, the oldest is dropped.
                history.Add($"{(isWinner ? "W" : "L")}|{sign}{lastPointsChange}|{System.DateTime.Now:dd/MM/yy HH:mm}|{modeName}");
                if (history.Count > 10) history.RemoveAt(0);

                bl_DataBase.Instance.LocalUser.metaData.rawData.CompHistory = history;

                // Persists the record, placement and history changes made above in one save.
                bl_DataBase.Instance.SaveUserMetaData(null);
            }
            else
            {
                PlayerPrefs.SetInt(PP_WINS, wins);
                PlayerPrefs.SetInt(PP_LOSSES, losses);
                PlayerPrefs.SetInt(PP_POINTS, pts);
                PlayerPrefs.SetInt(PP_PLACED, placed ? 1 : 0);
                // Writes the prefs now rather than waiting for the application to quit.
                PlayerPrefs.Save();
            }

            // The format gives 27 as "+27", −15 as "−15" and 0 as "0".
            Debug.Log($"[Competitive] {(isWinner ? "VITÓRIA" : "DERROTA")} | " +
                      $"Delta: {lastPointsChange:+#;-#;0} | Total: {pts} pts | Rank: {GetRankNameFromPoints(pts)}" +
                      (lastWasPromotion ? " ⬆ PROMOVIDO!" : "") +
                      (lastWasRelegation ? " ⬇ Rebaixado" : ""));
        }

        /// <summary>
        /// Leaving after a finished match only clears the flag, and leaving a non-ranked room does
        /// nothing. Clearing _inRankedRoom keeps a second call from charging twice. Wins and losses
        /// are not touched.
        /// </summary>
        public override void OnLeftRoom()
        {
            if (_matchFinished) { _matchFinished = false; return; }
            if (!_inRankedRoom) return;
            _inRankedRoom = false;

            bool useCloud = bl_DataBase.IsUserLogged;
            int pts = useCloud ? bl_DataBase.Instance.LocalUser.metaData.rawData.CompPoints
                : PlayerPrefs.GetInt(PP_POINTS, 0);
            // 20 points with a 30-point penalty leaves 0.
            pts = Mathf.Max(0, pts - abandonPenalty);
            lastPointsChange = -abandonPenalty;
            lastMatchWon = false;

            if (useCloud)
            {
                bl_DataBase.Instance.LocalUser.metaData.rawData.CompPoints = pts;
                
                if (abandonBanMinutes > 0)
                {
                    // The suspension end is stored as the UTC time this many minutes from now, in
                    // ticks.
                    long lockTimestamp = System.DateTime.UtcNow.AddMinutes(abandonBanMinutes).Ticks;
                    bl_DataBase.Instance.LocalUser.metaData.AddDateEntry("CompBan", lockTimestamp);
                }
                
                bl_DataBase.Instance.SaveUserMetaData(null);
            }
            else
            {
                PlayerPrefs.SetInt(PP_POINTS, pts);
                PlayerPrefs.Save();
            }

            Debug.Log($"[Competitive] ⚠ Abandono! Penalidade: -{abandonPenalty} pts.");
        }

        /// <summary>
        /// Like the other getters, this switches source whenever login state changes, matching what
        /// ProcessMatchResult writes.
        /// </summary>
        public int GetCurrentPoints()
            => bl_DataBase.IsUserLogged
                ? bl_DataBase.Instance.LocalUser.metaData.rawData.CompPoints
                : PlayerPrefs.GetInt(PP_POINTS, 0);

        public int GetCurrentWins()
            => bl_DataBase.IsUserLogged
                ? bl_DataBase.Instance.LocalUser.metaData.rawData.CompWins
                : PlayerPrefs.GetInt(PP_WINS, 0);

        public int GetCurrentLosses()
            => bl_DataBase.IsUserLogged
                ? bl_DataBase.Instance.LocalUser.metaData.rawData.CompLosses
                : PlayerPrefs.GetInt(PP_LOSSES, 0);

        public bool IsPlaced()
            => bl_DataBase.IsUserLogged
                ? bl_DataBase.Instance.LocalUser.metaData.rawData.CompPlaced
                : PlayerPrefs.GetInt(PP_PLACED, 0) == 1;

        public int GetCurrentRankIndex() => GetRankIndexFromPoints(GetCurrentPoints());
        /// <summary>
        /// Before placement this always shows rankNames[0], while the rank index and icon still
        /// follow raw points.
        /// </summary>
        public string GetCurrentRankName() => IsPlaced() ? GetRankNameFromPoints(GetCurrentPoints()) : rankNames[0];

        /// <summary>
        /// Retorna o Sprite da insígnia de rank atual do usuário.
        /// </summary>
        public Sprite GetCurrentRankIcon()
        {
            if (rankIcons == null || rankIcons.Length == 0) return null;
            int idx = Mathf.Clamp(GetCurrentRankIndex(), 0, rankIcons.Length - 1);
            return rankIcons[idx];
        }
        /// <summary>
        /// Example: 650 points is index 3, between 600 and 1000, so progress is 50 / 400 = 0.125.
        /// Past the last threshold the span is taken as 1000, so 4100 points gives 0.5.
        /// </summary>
        public float GetRankProgress()
        {
            if (!IsPlaced()) return 0f;
            int pts = GetCurrentPoints();
            int idx = GetRankIndexFromPoints(pts);
            int currentThreshold = rankThresholds[idx];
            int nextThreshold = (idx + 1 < rankThresholds.Length)
                ? rankThresholds[idx + 1]
                : currentThreshold + 1000;
            return Mathf.Clamp01((float)(pts - currentThreshold) / (nextThreshold - currentThreshold));
        }

        /// <summary>
        /// Scans upward and stops at the first threshold above pts; an array with one element or
        /// none always gives 0.
        /// </summary>
        public int GetRankIndexFromPoints(int pts)
        {
            int idx = 0;
            for (int i = 1; i < rankThresholds.Length; i++)
            {
                if (pts < rankThresholds[i]) break;
                idx = i;
            }
            return idx;
        }

        public string GetRankNameFromPoints(int pts)
        {
            int idx = GetRankIndexFromPoints(pts);
            // Clamps to the last name when rankNames is shorter than the thresholds.
            return idx < rankNames.Length ? rankNames[idx] : rankNames[rankNames.Length - 1];
        }

        /// <summary>
        /// The "isComp" room property counts as ranked when it is the bool true or the int 1; any
        /// other value or type is not ranked.
        /// </summary>
        public bool IsCurrentRoomRanked()
        {
            if (PhotonNetwork.CurrentRoom == null) return false;
            if (!PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("isComp")) return false;
            object val = PhotonNetwork.CurrentRoom.CustomProperties["isComp"];
            if (val is bool b) return b;
            if (val is int i) return i == 1;
            return false;
        }
    }
}
