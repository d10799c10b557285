/*
 * Runs ranked matchmaking on Photon. StartSearch checks the connection, current room, an abandon
 * ban and ping, then starts SearchRoutine. Every 2 seconds the routine tries a filtered random
 * join in one SQL lobby. It widens the accepted MMR window until maxMmrRange and finally creates
 * its own ranked room. Photon callbacks end the search: a join (including one into a room just
 * created) stops the routine, while a failed creation or a disconnect cancels it. The _searching
 * flag is shared by StartSearch, Update's timer, the routine's loop and the callbacks.
 */
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

namespace ZENDAVO.Addons.Competitive
{
    public class bl_CompetitiveMatchmaking : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Set by the first Awake. The Instance getter falls back to a scene search while it is
        /// null.
        /// </summary>
        private static bl_CompetitiveMatchmaking _instance;
        /// <summary>
        /// Rooms must be created and searched in this same SQL lobby, or the C0/C1 (isComp/roomMMR)
        /// filter never matches.
        /// </summary>
        private static readonly TypedLobby RankedSqlLobby = new TypedLobby("RankedLobby", LobbyType.SqlLobby);

        [Header("── MODO / SALA ─────────────────────────────")]
        public GameMode preferredMode = GameMode.MF; 
        /// <summary>
        /// Passed both as the expected max players when joining and as MaxPlayers when creating, so
        /// it also restricts which rooms a join can match.
        /// </summary>
        public byte maxPlayers = 10;                 
        public string roomPrefix = "RANKED";          

        [Header("── LIMITE DE PING ───────────────────────────")]
        public int maxPingAllowed = 120;              

        [Header("── EXPANSÃO DE MMR ──────────────────────────")]
        public int initialMmrRange = 100;             
        public int maxMmrRange = 600;                 
        /// <summary>
        /// Measured in the routine's 2 s ticks, so a value that is not a multiple of 2 rounds up.
        /// For example, 5 acts as 6.
        /// </summary>
        public float expansionIntervalSeconds = 12f;   
        public int expansionStep = 75;                 

        [Header("── UI AVANÇADA ─────────────────────────────")]
        public GameObject searchPanel;
        public GameObject searchButton;
        public GameObject cancelButton;
        [Space(10)]
        public TextMeshProUGUI statusText;
        public TextMeshProUGUI pingText;
        public TextMeshProUGUI eloRangeText;

        [Header("── TEMPO & FEEDBACK ─────────────────────────")]
        public TextMeshProUGUI timerText;            // Tempo decorrido: "01:23"
        public TextMeshProUGUI estimatedTimeText;    // Tempo estimado: "~45s"
        [Tooltip("Som tocado a cada 'tick' do timer (opcional)")]
        public AudioClip timerTickClip;              // Som opcional a cada tick
        [Tooltip("Som tocado quando a partida é encontrada (opcional)")]
        public AudioClip matchFoundClip;             // Som ao encontrar partida
        public AudioSource audioSource;              // Manager de áudios

        // ─── Estado interno ─────────────────────────────
        private bool _searching;
        /// <summary>
        /// Half-width of the MMR window around the player's points that the join filter accepts.
        /// </summary>
        private int _currentMmrRange;
        /// <summary>
        /// Seconds since the last expansion. It is advanced in fixed 2 s steps by SearchRoutine,
        /// not by real time.
        /// </summary>
        private float _searchTimer;
        /// <summary>
        /// Real elapsed time, added up frame by frame in Update and shown by timerText.
        /// </summary>
        private float _totalSearchTime;               // Tempo total da busca atual
        /// <summary>
        /// Display only. It never affects matchmaking.
        /// </summary>
        private float _estimatedTime = 45f;           // Tempo estimado calculado
        private Coroutine _searchCoroutine;           // Guarda a referência da busca
        private int _dotCount;                        // Contador da animação de pontos ("...")

        public static bl_CompetitiveMatchmaking Instance
        {
            get
            {
                // Can still return null when no instance exists in the scene.
                if (_instance == null)
                    _instance = Object.FindObjectOfType<bl_CompetitiveMatchmaking>();
                return _instance;
            }
        }

        private void Awake()
        {
            // The first instance to wake keeps the static slot, and any later duplicate destroys
            // its own GameObject.
            if (_instance == null) _instance = this;
            else if (_instance != this)
            {
                Destroy(gameObject);
                return;
            }
            // Makes sure the tick and match-found clips always have a source to play on.
            if (audioSource == null)
                audioSource = gameObject.AddComponent<AudioSource>();
        }

        private void Update()
        {
            // Atualização em tempo real do PING no HUD de Matchmaking
            if (pingText != null && PhotonNetwork.IsConnectedAndReady)
            {
                int ping = PhotonNetwork.GetPing();
                // Under 60 ms is green, 60 to 99 ms is yellow, and 100 ms or more is red.
                string color = ping < 60 ? "#00FF00" : ping < 100 ? "#FFFF00" : "#FF0000";
                pingText.text = $"PING: <color={color}>{ping} ms</color>";
            }

            // Atualizar Cronômetro e Estética Cyberpunk
            if (_searching)
            {
                _totalSearchTime += Time.deltaTime;
                if (timerText != null)
                {
                    int mins = Mathf.FloorToInt(_totalSearchTime / 60f);
                    // For example, 83.4 s gives mins 1 and secs 23, shown as "01:23".
                    int secs = Mathf.FloorToInt(_totalSearchTime - mins * 60);
                    timerText.text = $"{mins:00}:{secs:00}";
                    
                    // Efeito Neon Pulsante no timer
                    float alpha = Mathf.Sin(Time.time * 4f) * 0.5f + 0.5f;
                    // Keeps the text's RGB and pulses only its alpha, starting from 0.3 so the
                    // timer never fully disappears.
                    timerText.color = new Color(timerText.color.r, timerText.color.g, timerText.color.b, alpha + 0.3f);
                }
            }
        }

        // ════════════════════════════════════════════
        // API PÚBLICA
        // ════════════════════════════════════════════

        public void StartSearch()
        {
            // The checks run in this order: connection, already in a room, search already running,
            // ban, ping. The first one that fails sets the status and stops the start.
            if (!PhotonNetwork.IsConnectedAndReady)
            {
                SetStatus("<color=yellow>Aguardando conexão...</color>");
                return;
            }

            if (PhotonNetwork.InRoom)
            {
                SetStatus("<color=red>Já está em uma sala!</color>");
                return;
            }

            // A second start during a running search is ignored silently and leaves the status
            // unchanged.
            if (_searching) return;

            // ─── 1. VERIFICAR PENALIDADE DE ABANDONO (Persistente) ───
            if (bl_DataBase.IsUserLogged && bl_DataBase.Instance.LocalUser.metaData.TryGetDateEntry("CompBan", out var banEntry))
            {
                System.DateTime banTime = banEntry.GetDate();
                // The stored ban date is compared with UtcNow, so it is treated as a UTC time.
                if (System.DateTime.UtcNow < banTime)
                {
                    var remaining = banTime - System.DateTime.UtcNow;
                    // The whole minutes are shown, so a ban longer than an hour keeps its hours
                    // (e.g. 90:00 min).
                    SetStatus($"<color=red>❌ SUSPENSO POR ABANDONO!\n(Aguarde {(int)remaining.TotalMinutes:00}:{remaining.Seconds:00} min)</color>");
                    return;
                }
            }

            // ─── 2. VERIFICAR LIMITES DE CONEXÃO ───
            int myPing = PhotonNetwork.GetPing();
            if (myPing > maxPingAllowed)
            {
                SetStatus($"<color=red>Ping muito alto: {myPing} ms</color>\n(Limite: {maxPingAllowed} ms)");
                return;
            }

            _searching = true;
            _currentMmrRange = initialMmrRange;
            _searchTimer = 0f;
            _totalSearchTime = 0f;

            // ─── 3. CALCULAR TEMPO ESTIMADO ───
            // Estimativa baseada no Ping atual + margem aleatória
            _estimatedTime = Random.Range(30f, 60f) + (myPing * 0.2f);
            if (estimatedTimeText != null)
            {
                int estMins = Mathf.FloorToInt(_estimatedTime / 60f);
                int estSecs = Mathf.FloorToInt(_estimatedTime - estMins * 60);
                estimatedTimeText.text = $"EST: {estMins:0}:{estSecs:00}";
            }

            SetSearchUI(true);
            SetStatus("INICIANDO PROTOCOLO DE BUSCA...");

            // Stops any earlier routine so that only one search loop runs at a time.
            if (_searchCoroutine != null) StopCoroutine(_searchCoroutine);
            _searchCoroutine = StartCoroutine(SearchRoutine());
        }

        public void CancelSearch()
        {
            // Also reached from the failure and disconnect callbacks when no search is running. It
            // still resets the UI and leaves any joined room.
            _searching = false;

            if (_searchCoroutine != null)
            {
                StopCoroutine(_searchCoroutine);
                _searchCoroutine = null;
            }

            // Retorna a cor original no timer
            if (timerText != null) timerText.color = Color.white;

            SetSearchUI(false);
            SetStatus("Busca Cancelada.");

            if (PhotonNetwork.InRoom)
                PhotonNetwork.LeaveRoom();
        }

        // ════════════════════════════════════════════
        // LÓGICA INTERNA
        // ════════════════════════════════════════════

        private System.Collections.IEnumerator SearchRoutine()
        {
            // MMR is read once per search, so point changes during the search are not picked up.
            // Without a manager the player searches as 0.
            int playerMMR = bl_CompetitiveManager.Instance != null
                ? bl_CompetitiveManager.Instance.GetCurrentPoints()
                : 0;

            yield return new WaitForSeconds(0.5f);

            while (_searching)
            {
                UpdateEloRangeText(playerMMR);
                // The join is asynchronous. Success arrives at OnJoinedRoom and failure at
                // OnJoinRandomFailed. Either way, the next attempt follows after the 2 s wait.
                TryJoinRoom(playerMMR);

                yield return new WaitForSeconds(2f);

                _searchTimer += 2f;

                // Animação charmosa nos pontos "Buscando..."
                UpdateSearchAnimation();
                // The animated status set just before this overwrites any expansion message every
                // tick, so that message is visible for about one tick.
                PlayTickSound();

                // Expandir radar de busca se não achar ninguém na janela atual
                if (_searchTimer >= expansionIntervalSeconds && _searching)
                {
                    _searchTimer = 0f;
                    if (_currentMmrRange < maxMmrRange)
                    {
                        _currentMmrRange = Mathf.Min(_currentMmrRange + expansionStep, maxMmrRange);
                        SetStatus($"<color=#FFD700>AMPLIANDO RADAR DE ELO (+{expansionStep})</color>");
                    }
                    else
                    {
                        // Fallback: criar nova sala pública pronta
                        SetStatus("<color=#00FFFF>LIMITE MÁXIMO ATINGIDO. ESTABELECENDO NOVA SALA...</color>");
                        // Creating a room also joins it, so OnJoinedRoom follows and handles the
                        // UI and sound just as for a joined room.
                        CreateRankedRoom(playerMMR);
                        _searching = false;
                        yield break;
                    }
                }
            }
        }

        private void UpdateSearchAnimation()
        {
            // Dots cycle 1, 2, 3, 0.
            _dotCount = (_dotCount + 1) % 4; // Ciclo de 0 a 3 pontos
            string dots = new string('.', _dotCount);
            SetStatus($"PROCURANDO OPONENTES COMPATÍVEIS{dots}");
        }

        private void UpdateEloRangeText(int playerMMR)
        {
            if (eloRangeText != null)
                eloRangeText.text = $"FAIXA DE ELO ATUAL: <color=white>{Mathf.Max(0, playerMMR - _currentMmrRange)}</color> ATÉ <color=white>{playerMMR + _currentMmrRange}</color>";
        }

        private void PlayTickSound()
        {
            if (audioSource != null && timerTickClip != null)
                audioSource.PlayOneShot(timerTickClip, 1.0f);
        }

        private void TryJoinRoom(int playerMMR)
        {
            // The SQL lobby filters only on the properties named C0 to C9, so isComp and roomMMR are
            // searched as C0 and C1, which CreateRankedRoom lists as lobby properties.
            string sqlFilter = $"C0 = 1 AND C1 >= {playerMMR - _currentMmrRange} AND C1 <= {playerMMR + _currentMmrRange}";
            // FillRoom prefers filling rooms that already exist. The lobby passed here must be the
            // same one CreateRankedRoom uses.
            PhotonNetwork.JoinRandomRoom(null, maxPlayers, MatchmakingMode.FillRoom, RankedSqlLobby, sqlFilter);
        }

        private void CreateRankedRoom(int playerMMR)
        {
            // C0 and C1 duplicate the isComp and roomMMR values, so rooms made here match the
            // filter that TryJoinRoom builds. All five keys are exposed to the lobby.
            RoomOptions options = new RoomOptions
            {
                MaxPlayers = maxPlayers,
                PublishUserId = true,
                CustomRoomProperties = new ExitGames.Client.Photon.Hashtable
                {
                    { "isComp", 1 },
                    { "roomMMR", playerMMR },
                    { "rGm", (int)preferredMode },
                    { "C0", 1 },
                    { "C1", playerMMR }
                },
                CustomRoomPropertiesForLobby = new[] { "isComp", "roomMMR", "rGm", "C0", "C1" }
            };

            // The name is the prefix plus the first 6 hex digits of a new GUID in upper case, for
            // example "RANKED_" followed by six characters. A name clash ends in
            // OnCreateRoomFailed, which cancels the search.
            PhotonNetwork.CreateRoom($"{roomPrefix}_{System.Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper()}", options, RankedSqlLobby);
        }

        // ════════════════════════════════════════════
        // CALLBACKS DO PHOTON
        // ════════════════════════════════════════════

        public override void OnJoinedRoom()
        {
            // Also runs for the room created by CreateRankedRoom, since creating a room joins it.
            _searching = false;

            if (_searchCoroutine != null)
            {
                StopCoroutine(_searchCoroutine);
                _searchCoroutine = null;
            }

            SetSearchUI(false);
            SetStatus("<color=#00FF00>⚡ PARTIDA ENCONTRADA! CONECTANDO...</color>");

            // Feedback dourado de partida encontrada
            if (audioSource != null && matchFoundClip != null)
                audioSource.PlayOneShot(matchFoundClip, 1.0f);

            // The timer stays green until CancelSearch sets it back to white.
            if (timerText != null) timerText.color = Color.green;
        }

        public override void OnCreatedRoom()
        {
            // Only updates the status. Stopping the search is left to OnJoinedRoom.
            SetStatus("⏳ Servidor alocado. Aguardando jogadores...");
        }

        /// <summary>
        /// Failed joins change no state. The routine simply retries on its next tick with the
        /// current range.
        /// </summary>
        public override void OnJoinRandomFailed(short returnCode, string message)
        {
            // Ignorado enquanto o coroutine de busca estiver expandindo (Continua tentando)
        }

        public override void OnCreateRoomFailed(short returnCode, string message)
        {
            // CancelSearch sets its own status first, and the next line overwrites it with the
            // failure message.
            CancelSearch();
            SetStatus($"<color=red>Falha crítica no servidor: {message}</color>");
        }

        public override void OnDisconnected(DisconnectCause cause)
        {
            // CancelSearch also tries to leave a room here, but only does so if Photon still
            // reports being in one.
            CancelSearch();
            SetStatus($"<color=red>Conexão interrompida: {cause}</color>");
        }

        // ════════════════════════════════════════════
        // HELPERS DE UI
        // ════════════════════════════════════════════

        private void SetStatus(string msg)
        {
            if (statusText != null)
                statusText.text = msg;
        }

        private void SetSearchUI(bool isSearching)
        {
            if (searchPanel != null) searchPanel.SetActive(isSearching);
            if (searchButton != null) searchButton.SetActive(!isSearching);
            if (cancelButton != null) cancelButton.SetActive(isSearching);
            // The elapsed-time text is reset only when the search UI is hidden.
            if (!isSearching && timerText != null) timerText.text = "00:00";
        }
    }
}
