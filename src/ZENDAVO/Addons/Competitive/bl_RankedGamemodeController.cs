using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZENDAVO.Internal.Structures;

namespace ZENDAVO.Addons.Competitive
{
    /// <summary>
    /// ============================================================
    ///  bl_RankedGamemodeController.cs
    ///  Controlador de regras da partida ranqueada.
    ///
    ///  RESPONSABILIDADES:
    ///  1. Contador de rounds (Time1 vs Time2), ex: 7-5
    ///  2. Detecção de abandono (jogador que desconecta → aviso na HUD)
    ///  3. Condição de vitória da partida (primeiro a 9 rounds no MR16)
    ///  4. Overlay visual de Round Atual na HUD
    ///  5. Ativo apenas em salas ranqueadas do gerenciador competitivo
    /// ============================================================
    /// </summary>
    public class bl_RankedGamemodeController : MonoBehaviourPunCallbacks
    {
        private static bl_RankedGamemodeController _instance;

        [Header("── REGRAS DA PARTIDA ──────────────────────────")]
        [Tooltip("Rounds que uma equipe precisa ganhar para vencer a partida")]
        public int roundsToWin = 9;
        [Tooltip("Máximo de rounds possíveis antes de encerrar por empate")]
        public int maxRounds = 16;

        [Tooltip("Jogadores por time (5v5)")]
        public int playersPerTeam = 5;

        [Header("── HUD DE ROUNDS ─────────────────────────────")]
        public TextMeshProUGUI team1RoundsText;
        public TextMeshProUGUI team2RoundsText;
        public TextMeshProUGUI roundNumberText;
        public TextMeshProUGUI roundResultText;
        public GameObject roundWinnerBanner;

        private const string KEY_T1_ROUNDS  = "RndT1";
        private const string KEY_T2_ROUNDS  = "RndT2";
        private const string KEY_CUR_ROUND  = "RndCur";
        private const string KEY_MATCH_OVER = "RndOver";

        private int _team1Rounds = 0;
        /// <summary>
        /// Only the MasterClient's copy is authoritative; other clients overwrite theirs from RPCs
        /// and room properties.
        /// </summary>
        private int _team2Rounds = 0;
        private int _currentRound = 1;
        private bool _matchOver = false;

        /// <summary>
        /// Whether the round end being raised ends the match: in a ranked room with these round rules only the one
        /// they raise when they end it, elsewhere every round end.
        /// </summary>
        public static bool RoundEndEndsMatch => Instance == null || !Instance.IsRankedRoom() || Instance._matchOver;

        // Rastreia jogadores que estavam na sala no início
        private HashSet<int> _playersAtStart = new HashSet<int>();

        public static bl_RankedGamemodeController Instance
        {
            get
            {
                if (_instance == null)
                    _instance = FindObjectOfType<bl_RankedGamemodeController>();
                return _instance;
            }
        }

        private void Awake()
        {
            if (_instance == null) { _instance = this; }
            else if (_instance != this) { Destroy(gameObject); return; }
        }

        private void Start()
        {
            // Outside a ranked room Start does nothing, leaving the start set empty and the HUD at
            // defaults.
            if (!PhotonNetwork.InRoom || !IsRankedRoom()) return;

            // Registre todos os jogadores presentes no início
            foreach (var p in PhotonNetwork.PlayerList)
                _playersAtStart.Add(p.ActorNumber);

            // A match still running in the room (match-over flag stored as false) goes on from its
            // stored rounds, for a player joining late and for a later MasterClient; otherwise a new
            // match starts.
            var stored = PhotonNetwork.CurrentRoom.CustomProperties;
            if (stored[KEY_MATCH_OVER] is bool over && !over)
                OnRoomPropertiesUpdate(stored);
            // Apenas quem é MasterClient gerencia os estados autoritativos da sala
            else if (PhotonNetwork.IsMasterClient)
                InitializeRoundState();

            RefreshHUD();
        }

        // ─── Eventos ZENDAVO ─────────────────────────────────────────────────────

        public override void OnEnable()
        {
            base.OnEnable();
            // Usa o evento nativo que o ZENDAVO dispara no fim de cada round
            bl_EventHandler.onRoundEnd   += OnRoundEnd;
            bl_EventHandler.onMatchStart += OnMatchStart;
        }

        public override void OnDisable()
        {
            base.OnDisable();
            bl_EventHandler.onRoundEnd   -= OnRoundEnd;
            bl_EventHandler.onMatchStart -= OnMatchStart;
        }

        // ─── Inicialização ────────────────────────────────────────────────────

        private void InitializeRoundState()
        {
            ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable
            {
                { KEY_T1_ROUNDS,  0     },
                { KEY_T2_ROUNDS,  0     },
                { KEY_CUR_ROUND,  1     },
                { KEY_MATCH_OVER, false }
            };
            PhotonNetwork.CurrentRoom.SetCustomProperties(props);
        }

        private void OnMatchStart()
        {
            RefreshHUD();
        }

        private void OnRoundEnd()
        {
            // Somente o MasterClient processa o resultado para evitar race-conditions
            if (!PhotonNetwork.IsMasterClient) return;
            // Blocks rounds after the match ends, including the round end event RPC_MatchOver
            // dispatches itself.
            if (_matchOver || !IsRankedRoom()) return;

            StartCoroutine(ProcessRoundResult());
        }

        /// <summary>
        /// Lê os scores finais do round e determina o vencedor.
        /// </summary>
        private IEnumerator ProcessRoundResult()
        {
            // Pequena espera para garantir que os scores de round foram sincronizados
            yield return new WaitForSeconds(0.5f);
            // Quem saiu da sala nesse meio-tempo não tem round a processar
            if (!PhotonNetwork.InRoom) yield break;

            int t1Score = bl_Extensions.GetRoomScore(PhotonNetwork.CurrentRoom, Team.Team1);
            int t2Score = bl_Extensions.GetRoomScore(PhotonNetwork.CurrentRoom, Team.Team2);

            int roundWinner = 0; // 0 = empate, 1 = Team1, 2 = Team2
            // Equal scores count as a drawn round: no side gains, but the round number still
            // advances.
            if (t1Score > t2Score) roundWinner = 1;
            else if (t2Score > t1Score) roundWinner = 2;

            // Registra o ganhador do round
            if (roundWinner == 1) _team1Rounds++;
            else if (roundWinner == 2) _team2Rounds++;
            // Advanced after every round, so after round 16 it becomes 17 and exceeds maxRounds of
            // 16.
            _currentRound++;

            // Sincroniza via properties
            ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable
            {
                { KEY_T1_ROUNDS, _team1Rounds },
                { KEY_T2_ROUNDS, _team2Rounds },
                { KEY_CUR_ROUND, _currentRound }
            };
            // Room properties let late joiners read the score; the RPC right after updates those
            // already present.
            PhotonNetwork.CurrentRoom.SetCustomProperties(props);

            // Envia evento de round result para todos na sala
            photonView.RPC("RPC_RoundResult", RpcTarget.All, roundWinner, _team1Rounds, _team2Rounds, _currentRound);

            // Verifica condição de fim de partida
            if (_team1Rounds >= roundsToWin)
            {
                yield return new WaitForSeconds(2f);
                EndMatch(winnerTeam: 1);
            }
            else if (_team2Rounds >= roundsToWin)
            {
                yield return new WaitForSeconds(2f);
                EndMatch(winnerTeam: 2);
            }
            else if (_currentRound > maxRounds)
            {
                yield return new WaitForSeconds(2f);
                EndMatch(winnerTeam: 0); // Empate (limite de rounds atingido)
            }
        }

        [PunRPC]
        private void RPC_RoundResult(int roundWinner, int t1Rounds, int t2Rounds, int roundNum)
        {
            _team1Rounds = t1Rounds;
            _team2Rounds = t2Rounds;
            _currentRound = roundNum;
            RefreshHUD();

            if (roundWinner > 0)
            {
                StartCoroutine(ShowRoundWinnerBanner(
                    roundWinner == 1 ? "EQUIPE 1 GANHOU O ROUND" : "EQUIPE 2 GANHOU O ROUND",
                    localTeamWon: roundWinner == (int)bl_Extensions.GetPlayerTeam(PhotonNetwork.LocalPlayer)
                ));
            }
            else
            {
                StartCoroutine(ShowRoundWinnerBanner("ROUND EMPATADO", false));
            }
        }

        private void EndMatch(int winnerTeam)
        {
            // Set before the RPC so the MasterClient stops processing even before its own RPC
            // arrives.
            _matchOver = true;

            ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable
            {
                { KEY_MATCH_OVER, true }
            };
            PhotonNetwork.CurrentRoom.SetCustomProperties(props);

            photonView.RPC("RPC_MatchOver", RpcTarget.All, winnerTeam);
        }

        [PunRPC]
        private void RPC_MatchOver(int winnerTeam)
        {
            _matchOver = true;
            bool localWon = winnerTeam == (int)bl_Extensions.GetPlayerTeam(PhotonNetwork.LocalPlayer);

            // With a draw localWon is false, so the colour below falls through to yellow.
            string msg = winnerTeam == 0 ? "EMPATE!" : (localWon ? "🏆 VITÓRIA!" : "💀 DERROTA");

            if (roundResultText != null)
            {
                roundResultText.text  = msg;
                roundResultText.color = localWon ? Color.green : (winnerTeam == 0 ? Color.yellow : Color.red);
                roundResultText.gameObject.SetActive(true);
            }

            Debug.Log($"[Ranked 5v5] Partida encerrada. Vencedor: Time {winnerTeam}. Local ganhou: {localWon}");

            // Re-raises the round end event on every client; OnRoundEnd ignores it because
            // _matchOver is already set.
            bl_EventHandler.DispatchRoundEndEvent();
        }

        // ─── Desconexão ───────────────────────────────────────────────────────

        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
            if (!IsRankedRoom() || _matchOver) return;
            if (!_playersAtStart.Contains(otherPlayer.ActorNumber)) return;

            Debug.Log($"[Ranked 5v5] ⚠ Jogador {otherPlayer.NickName} saiu no meio da partida!");

            // Notifica a UI para exibir o aviso visual.
            bl_CompetitiveHUD hud = FindObjectOfType<bl_CompetitiveHUD>();
            if (hud != null)
            {
                hud.ShowPlayerLeftAlert(otherPlayer.NickName);
            }
        }

        public override void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
        {
            // Each key is read only when present, since a property update can carry just the
            // match-over flag.
            if (propertiesThatChanged.ContainsKey(KEY_T1_ROUNDS))
                _team1Rounds = (int)propertiesThatChanged[KEY_T1_ROUNDS];
            if (propertiesThatChanged.ContainsKey(KEY_T2_ROUNDS))
                _team2Rounds = (int)propertiesThatChanged[KEY_T2_ROUNDS];
            if (propertiesThatChanged.ContainsKey(KEY_CUR_ROUND))
                _currentRound = (int)propertiesThatChanged[KEY_CUR_ROUND];

            RefreshHUD();
        }

        // ─── UI ───────────────────────────────────────────────────────────────

        private void RefreshHUD()
        {
            if (team1RoundsText != null) team1RoundsText.text = _team1Rounds.ToString();
            if (team2RoundsText != null) team2RoundsText.text = _team2Rounds.ToString();
            if (roundNumberText != null) roundNumberText.text = $"ROUND {_currentRound}/{maxRounds}";
        }

        private IEnumerator ShowRoundWinnerBanner(string msg, bool localTeamWon)
        {
            if (roundResultText != null)
            {
                roundResultText.text  = msg;
                roundResultText.color = localTeamWon ? Color.green : Color.red;
                roundResultText.gameObject.SetActive(true);
            }
            if (roundWinnerBanner != null) roundWinnerBanner.SetActive(true);

            yield return new WaitForSeconds(3f);
            // The match result, shown in the same text while this banner ran, stays on screen.
            if (_matchOver) yield break;

            if (roundResultText != null)   roundResultText.gameObject.SetActive(false);
            if (roundWinnerBanner != null) roundWinnerBanner.SetActive(false);
        }

        private bool IsRankedRoom()
        {
            return bl_CompetitiveManager.Instance != null &&
                   bl_CompetitiveManager.Instance.IsCurrentRoomRanked();
        }
    }
}
