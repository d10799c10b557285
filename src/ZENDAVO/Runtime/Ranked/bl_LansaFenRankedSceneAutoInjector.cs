/*
 * Keeps one injector alive across scene loads and, 0.6 s after each load, adds ranked UI to the
 * scene. The scene open at startup is handled through Start, and later scenes through the
 * sceneLoaded handler. Each pass sorts the scene by substrings of its lowercase name and by
 * whether a network room or match objects exist. Excluded screens only lose the lobby card. Match
 * scenes get an end-game component and a top-left HUD badge, and lobby or menu scenes get a
 * top-right card with a hidden details modal. Every element is built in code and assigned to
 * fields of bl_LansaFenRankedInGameHUD or bl_LansaFenRankedLobbyWidget, and nothing is built while
 * bl_LansaFenRankedManager.Instance is null.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using ZENDAVO.Runtime.Ranked;

namespace ZENDAVO.Runtime.Ranked
{
    /// <summary>
    /// Only one instance is kept, on a DontDestroyOnLoad object, so its sceneLoaded handler and any
    /// running coroutines outlive each scene change.
    /// </summary>
    public class bl_LansaFenRankedSceneAutoInjector : MonoBehaviour
    {
        /// <summary>
        /// Shared static reference, set by AutoInit through the Awake that AddComponent runs at
        /// once, and used by Awake to spot a second copy.
        /// </summary>
        private static bl_LansaFenRankedSceneAutoInjector instance;
        /// <summary>
        /// Set in OnDestroy so a coroutine still waiting out its delay, or a late sceneLoaded
        /// callback, stops instead of working on a destroyed object.
        /// </summary>
        private bool _destroyed;

        /// <summary>
        /// AfterSceneLoad runs this once after the first scene has loaded; the null check keeps it
        /// from adding a second injector when one already exists.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void AutoInit()
        {
            if (instance == null)
            {
                GameObject go = new GameObject("[LansaFen_Ranked_AutoInjector]");
                // AddComponent runs Awake before returning, so the sceneLoaded subscription is
                // already in place and this assignment repeats what Awake did.
                instance = go.AddComponent<bl_LansaFenRankedSceneAutoInjector>();
                DontDestroyOnLoad(go);
            }
        }

        void Awake()
        {
            // A second injector, such as one placed in a scene, destroys its own GameObject and
            // never subscribes, leaving the first one in charge.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
            // Subscribed once per surviving instance; OnDestroy removes the same handler, and
            // removing a handler that was never added, as on a destroyed duplicate, does nothing.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        void OnDestroy()
        {
            _destroyed = true;
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        /// <summary>
        /// Start covers the scene already open when the injector is created, and later scenes come
        /// through OnSceneLoaded. If both run for one scene, the second pass replaces what the
        /// first pass built.
        /// </summary>
        void Start()
        {
            // Injeta na cena atual para Editor e Runtime.
            // ActiveScene é válida no Start, evitando condição de corrida do SceneManager.GetActiveScene().
            Scene active = SceneManager.GetActiveScene();
            if (active.IsValid() && !string.IsNullOrEmpty(active.name))
            {
                // StartCoroutine runs the iterator up to its first yield, the wait, inside this
                // call, so this catch sees only errors raised while starting. Errors after the
                // wait meet the try blocks inside the coroutine.
                try { StartCoroutine(InjectForSceneDelayed(active)); }
                catch (System.Exception e) { Debug.LogWarning("[LansaFen Ranked] Start coroutine error: " + e.Message); }
            }
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Unity's overloaded == makes this == null true once the component is destroyed; while
            // the object is inactive, StartCoroutine can't run a coroutine, so the handler returns
            // early.
            if (_destroyed || this == null || !isActiveAndEnabled) return;
            try { StartCoroutine(InjectForSceneDelayed(scene)); }
            catch (System.Exception e) { Debug.LogWarning("[LansaFen Ranked] OnSceneLoaded coroutine error: " + e.Message); }
        }

        System.Collections.IEnumerator InjectForSceneDelayed(Scene scene)
        {
            // WaitForSeconds counts scaled time, so the searches run after 0.6 s of game time;
            // while Time.timeScale is 0, the coroutine stays parked here.
            yield return new WaitForSeconds(0.6f);
            
            // Because the injector outlives scenes, two loads within 0.6 s each keep their own
            // coroutine, and each one resumes with the Scene value it was given.
            if (_destroyed || this == null) yield break;
            // A scene unloaded during the wait is no longer valid, so its coroutine ends without
            // touching whatever scene is open now.
            if (!scene.IsValid() || string.IsNullOrEmpty(scene.name)) yield break;

            // Lowercased so the substring tests below match any casing: "MainMenu" becomes
            // "mainmenu" and matches "menu".
            string currentScene = scene.name.ToLower();

            // Ignora totalmente injeções de HUD em telas de customização, loading, login ou admin.
            if (currentScene.Contains("customiz") || currentScene.Contains("login") || 
                currentScene.Contains("loading") || currentScene.Contains("splash") || currentScene.Contains("admin") ||
                currentScene.Contains("ranking"))
            {
                CleanupLobbyWidget();
                yield break;
            }

            // Detecta se é uma cena de partida (gameplay) ou de lobby/menu.
            // A detecção de gameplay é baseada na presença de gerenciadores da partida real (bl_GameManager, bl_PlayerUIBank, bl_UIReferences)
            // ou se estivermos conectados a uma sala de jogo (InRoom).
            bool isInRoomOrGameScene = bl_PhotonNetwork.InRoom || 
                                       FindObjectOfType<bl_GameManager>() != null ||
                                       FindObjectOfType<bl_PlayerUIBank>() != null ||
                                       bl_UIReferences.Instance != null;

            if (isInRoomOrGameScene)
            {
                // Limpa quaisquer widgets antigos ou duplicados do Lobby e do HUD de jogo antigo se estiverem no jogo.
                CleanupLobbyWidget();
                
                // Each injection has its own try block, so an exception is logged as a warning and
                // the coroutine ends normally instead of failing.
                try { InjectGameScene(scene); }
                catch (System.Exception e) { Debug.LogWarning("[LansaFen Ranked] InjectGameScene error: " + e.Message); }
            }
            else
            {
                // Fora de jogo (no lobby/menu): remove o HUD dinâmico in-game.
                CleanupGameHudBadge();

                // Apenas injeta o Lobby Widget se estivermos explicitamente na cena do "Menu" ou "Lobby" (ou se o LobbyUI existir).
                // Isso evita injetar o widget do lobby sobre outras cenas como Customização de Armas, logins, etc.
                if (currentScene.Contains("menu") || currentScene.Contains("lobby") || FindObjectOfType<bl_LobbyUI>() != null)
                {
                    // A scene qualifies by its name or by having a bl_LobbyUI, so a lobby scene
                    // with any name still gets the card, while other scenes outside a match get
                    // nothing.
                    try { InjectLobbyScene(scene); }
                    catch (System.Exception e) { Debug.LogWarning("[LansaFen Ranked] InjectLobbyScene error: " + e.Message); }
                }
            }
        }

        void InjectGameScene(Scene scene)
        {
            // Verifica se o RankedManager já foi criado para aguardar
            if (bl_LansaFenRankedManager.Instance == null)
            {
                // Neither the end-game component nor the badge is added while the manager is
                // missing, and this class makes no new attempt until another scene load starts a
                // pass.
                Debug.LogWarning("[LansaFen Ranked] InjectGameScene: bl_LansaFenRankedManager.Instance é null. Injeção de jogo cancelada.");
                return;
            }

            // 1. Injeta a UI de Pontuação no Final de Partida (EndGame)
            bl_GameFinish finish = FindObjectOfType<bl_GameFinish>();
            // The GetComponent check keeps a second pass over the same scene from adding a second
            // bl_LansaFenRankedEndGameUI to the same object.
            if (finish != null && finish.GetComponent<bl_LansaFenRankedEndGameUI>() == null)
            {
                finish.gameObject.AddComponent<bl_LansaFenRankedEndGameUI>();
                Debug.Log("[LansaFen Ranked] bl_LansaFenRankedEndGameUI injetado com sucesso no bl_GameFinish!");
            }

            // 2. Busca o Canvas de Jogo (PlayerUICanvas ou Canvas [Default Game]) de forma segura
            Transform parentCanvas = null;
            // Canvas choice goes in priority order: the bank's PlayerUICanvas, then the first
            // Canvas under bl_UIReferences, then an overlay canvas, then any canvas at all.
            bl_PlayerUIBank uiBank = FindObjectOfType<bl_PlayerUIBank>();
            if (uiBank != null && uiBank.PlayerUICanvas != null)
            {
                parentCanvas = uiBank.PlayerUICanvas.transform;
            }
            else if (bl_UIReferences.Instance != null)
            {
                // The true argument includes inactive children, so a Canvas on a hidden object can
                // be picked, and the badge then stays hidden with it.
                Canvas c = bl_UIReferences.Instance.GetComponentInChildren<Canvas>(true);
                if (c != null) parentCanvas = c.transform;
            }

            // Fallback adicional: busca o primeiro Canvas de overlay na cena (excelente para cenas customizadas sem bl_UIReferences)
            if (parentCanvas == null)
            {
                // "First" means first in the array FindObjectsOfType returns. That array holds
                // only active canvases, and the code imposes no hierarchy order on it.
                Canvas[] canvases = FindObjectsOfType<Canvas>();
                foreach (Canvas c in canvases)
                {
                    if (c.renderMode == RenderMode.ScreenSpaceOverlay)
                    {
                        parentCanvas = c.transform;
                        break;
                    }
                }
                // Se nenhum Canvas de overlay for encontrado, usa o primeiro Canvas disponível como fallback
                if (parentCanvas == null && canvases.Length > 0)
                {
                    // Reached only when no canvas is in overlay mode, so a camera or world space
                    // canvas then hosts the badge.
                    parentCanvas = canvases[0].transform;
                }
            }

            // With no canvas at all, the badge is skipped without a log, while the end-game
            // component above may already have been added.
            if (parentCanvas != null)
            {
                // Remove badge antigo, caso exista (para mapas diferentes/recarregados)
                Transform badgeOld = parentCanvas.Find("LansaFen_Ranked_HUD_Badge");
                // Find looks only at direct children with this exact name. Destroy takes effect at
                // the end of the frame, so the old and new badge share the name until then.
                if (badgeOld != null) Destroy(badgeOld.gameObject);

                CreateGameHudRankBadge(parentCanvas);
            }
        }

        /// <summary>
        /// Builds a 148x34 badge anchored to the parent's top-left corner and wires it to
        /// bl_LansaFenRankedInGameHUD. The hard-coded texts show only until Refresh replaces them.
        /// </summary>
        void CreateGameHudRankBadge(Transform parent)
        {
            // Badge discreto no canto superior esquerdo
            GameObject badge = new GameObject("LansaFen_Ranked_HUD_Badge", typeof(RectTransform), typeof(Image));
            badge.transform.SetParent(parent, false);
            RectTransform badgeRT = badge.GetComponent<RectTransform>();
            // Anchor and pivot at the top-left make anchoredPosition an offset from that corner,
            // 10 px right and 95 px down, and the 148x34 size grows right and down from there.
            badgeRT.anchorMin = new Vector2(0f, 1f);
            badgeRT.anchorMax = new Vector2(0f, 1f);
            badgeRT.pivot = new Vector2(0f, 1f);
            badgeRT.anchoredPosition = new Vector2(10f, -95f); // Abaixo do kill/death/rank nativo
            badgeRT.sizeDelta = new Vector2(148f, 34f);

            Image bgImg = badge.GetComponent<Image>();
            bgImg.color = new Color(0.04f, 0.06f, 0.1f, 0.85f);
            Outline outline = badge.AddComponent<Outline>();
            outline.effectColor = new Color(1f, 0.72f, 0f, 0.45f);
            outline.effectDistance = new Vector2(1f, -1f);

            // Ícone do elo
            GameObject iconGo = new GameObject("Icon", typeof(RectTransform), typeof(Image));
            iconGo.transform.SetParent(badge.transform, false);
            RectTransform iconRT = iconGo.GetComponent<RectTransform>();
            iconRT.anchorMin = new Vector2(0f, 0.5f);
            iconRT.anchorMax = new Vector2(0f, 0.5f);
            iconRT.pivot = new Vector2(0f, 0.5f);
            // Left-middle anchoring with x 4 and width 28 puts the icon at 4 to 32 px, leaving 4
            // px before the text column starts at 36.
            iconRT.anchoredPosition = new Vector2(4f, 0f);
            iconRT.sizeDelta = new Vector2(28f, 28f);
            Image iconImg = iconGo.GetComponent<Image>();
            iconImg.preserveAspect = true;

            // Título
            GameObject titleGo = new GameObject("Title", typeof(RectTransform), typeof(TextMeshProUGUI));
            titleGo.transform.SetParent(badge.transform, false);
            RectTransform titleRT = titleGo.GetComponent<RectTransform>();
            titleRT.anchorMin = new Vector2(0f, 1f);
            titleRT.anchorMax = new Vector2(1f, 1f);
            titleRT.pivot = new Vector2(0f, 1f);
            // Text rows stretch across the badge: x 36 with a size delta of -38 gives 148 - 38 =
            // 110 px, ending at 146, 2 px from the right edge.
            titleRT.anchoredPosition = new Vector2(36f, -3f);
            titleRT.sizeDelta = new Vector2(-38f, 14f);
            TextMeshProUGUI titleTMP = titleGo.GetComponent<TextMeshProUGUI>();
            titleTMP.fontSize = 10;
            titleTMP.fontStyle = FontStyles.Bold;
            titleTMP.color = new Color(1f, 0.8f, 0.1f);
            titleTMP.text = "RANQUEADA";

            // Score
            GameObject scoreGo = new GameObject("Score", typeof(RectTransform), typeof(TextMeshProUGUI));
            scoreGo.transform.SetParent(badge.transform, false);
            RectTransform scoreRT = scoreGo.GetComponent<RectTransform>();
            scoreRT.anchorMin = new Vector2(0f, 0f);
            scoreRT.anchorMax = new Vector2(1f, 0f);
            scoreRT.pivot = new Vector2(0f, 0f);
            // The title sits 3 px below the top and the score 3 px above the bottom, each 14 px
            // tall, so 3 + 14 + 14 + 3 fills the 34 px height exactly.
            scoreRT.anchoredPosition = new Vector2(36f, 3f);
            scoreRT.sizeDelta = new Vector2(-38f, 14f);
            TextMeshProUGUI scoreTMP = scoreGo.GetComponent<TextMeshProUGUI>();
            scoreTMP.fontSize = 11;
            scoreTMP.fontStyle = FontStyles.Bold;
            scoreTMP.color = Color.white;
            scoreTMP.text = "1200 RP";

            // Script de Update reativo para o HUD
            bl_LansaFenRankedInGameHUD hudScript = badge.AddComponent<bl_LansaFenRankedInGameHUD>();
            // AddComponent ran the component's Awake and OnEnable before these three fields were
            // set, so those methods would find the fields null. Refresh comes only after all three
            // are assigned.
            hudScript.RankIconImage = iconImg;
            hudScript.RankTitleText = titleTMP;
            hudScript.RankScoreText = scoreTMP;
            hudScript.Refresh();
        }

        void InjectLobbyScene(Scene scene)
        {
            // Se estiver jogando/em partida ou na cena de gameplay, não injeta o widget do lobby
            if (bl_PhotonNetwork.InRoom || FindObjectOfType<bl_GameManager>() != null)
            {
                CleanupLobbyWidget();
                return;
            }

            string currentScene = scene.name.ToLower();
            // Evita injetar o Widget do Lobby fora da lobby (customização, login, loading, splash, admin)
            if (currentScene.Contains("customiz") || currentScene.Contains("login") || 
                currentScene.Contains("loading") || currentScene.Contains("splash") || currentScene.Contains("admin"))
            {
                CleanupLobbyWidget();
                return;
            }

            // Verifica se o RankedManager já foi criado para aguardar
            if (bl_LansaFenRankedManager.Instance == null)
            {
                // Returns before any cleanup or canvas search, so a card left from an earlier
                // scene is not removed on this path.
                Debug.LogWarning("[LansaFen Ranked] InjectLobbyScene: bl_LansaFenRankedManager.Instance é null. Injeção adiada.");
                return;
            }

            Canvas lobbyCanvas = GetMainLobbyCanvas();
            // A null canvas also leaves any existing card in place, since the cleanup below only
            // runs once a canvas is found.
            if (lobbyCanvas == null) return;

            // Destroy is deferred to the end of the frame, so the old card still exists alongside
            // the new one for the rest of this frame.
            CleanupLobbyWidget();
            BuildLobbyRankedWidget(lobbyCanvas.transform);
        }

        Canvas GetMainLobbyCanvas()
        {
            if (bl_LobbyUI.Instance != null)
            {
                // GetComponentInParent checks the lobby object itself and then its ancestors, so
                // the card goes onto the canvas that already holds the lobby UI.
                Canvas c = bl_LobbyUI.Instance.GetComponentInParent<Canvas>();
                if (c != null) return c;
            }

            // GameObject.Find returns only active objects, so an inactive canvas with this name is
            // passed over.
            GameObject defaultCanvas = GameObject.Find("Canvas [Default Menu]");
            if (defaultCanvas != null)
            {
                Canvas c = defaultCanvas.GetComponent<Canvas>();
                if (c != null) return c;
            }

            Canvas[] allCanvases = FindObjectsOfType<Canvas>();
            foreach (Canvas c in allCanvases)
            {
                // Only overlay canvases count here, and the name filter skips chat, friend, popup,
                // dialog and tooltip canvases. If every overlay canvas is skipped, null comes back
                // and no card is built.
                if (c.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    string name = c.name.ToLower();
                    // Ignora canvases sobrepostos de popups e amigos
                    if (!name.Contains("chat") && !name.Contains("friend") && 
                        !name.Contains("popup") && !name.Contains("dialog") && !name.Contains("tooltip"))
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The old widget's GameObject is destroyed, and its details modal, a sibling under the
        /// canvas, with it.
        /// </summary>
        void CleanupLobbyWidget()
        {
            // FindObjectsOfType without arguments returns only active objects, so a card on an
            // inactive object is not found and stays.
            bl_LansaFenRankedLobbyWidget[] widgets = FindObjectsOfType<bl_LansaFenRankedLobbyWidget>();
            foreach (var w in widgets)
            {
                // The != null tests use Unity's null, which is also true for objects destroyed
                // earlier, such as a modal that is already gone.
                if (w != null && w.DetailsModal != null) Destroy(w.DetailsModal);
                if (w != null && w.gameObject != null) Destroy(w.gameObject);
            }
        }

        void CleanupGameHudBadge()
        {
            bl_LansaFenRankedInGameHUD[] huds = FindObjectsOfType<bl_LansaFenRankedInGameHUD>();
            foreach (var h in huds)
            {
                // Destroys the whole badge GameObject that holds the HUD script, and with it the
                // icon, title and score children built in CreateGameHudRankBadge.
                if (h != null && h.gameObject != null) Destroy(h.gameObject);
            }
        }

        /// <summary>
        /// Builds the 248x74 lobby rank card in the top-right corner and its details modal, and
        /// wires every element to bl_LansaFenRankedLobbyWidget. The texts, 50 % fill and sprite 0 are
        /// initial values that the widget script later replaces.
        /// </summary>
        void BuildLobbyRankedWidget(Transform parent)
        {
            // Garante que nenhum widget do lobby apareça durante partida (na sala)
            if (bl_PhotonNetwork.InRoom || FindObjectOfType<bl_GameManager>() != null)
            {
                // Returns without a log, unlike the null checks below, so a card request made
                // during a match ends quietly.
                return;
            }

            if (parent == null)
            {
                Debug.LogWarning("[LansaFen Ranked] BuildLobbyRankedWidget: parent Transform é null.");
                return;
            }

            // Checked before anything is created, so no half-built card is left on the canvas when
            // the manager is missing.
            if (bl_LansaFenRankedManager.Instance == null)
            {
                Debug.LogWarning("[LansaFen Ranked] BuildLobbyRankedWidget: bl_LansaFenRankedManager.Instance é null. Widget não criado.");
                return;
            }

            // Painel principal do Widget (sofisticado e moderno)
            GameObject widgetGo = new GameObject("LansaFen_Ranked_Lobby_Widget", typeof(RectTransform), typeof(Image));
            widgetGo.transform.SetParent(parent, false);
            RectTransform widgetRT = widgetGo.GetComponent<RectTransform>();
            // Top-right anchor and pivot put the card's top-right corner 22 px left of and 112 px
            // below the canvas corner, and the 248x74 size extends left and down from it.
            widgetRT.anchorMin = new Vector2(1f, 1f);
            widgetRT.anchorMax = new Vector2(1f, 1f);
            widgetRT.pivot = new Vector2(1f, 1f);
            widgetRT.anchoredPosition = new Vector2(-22f, -112f); // Posicionado no canto superior direito
            widgetRT.sizeDelta = new Vector2(248f, 74f); // Expandido verticalmente para comportar 3 linhas limpas sem sobreposição

            Image bgImg = widgetGo.GetComponent<Image>();
            bgImg.color = new Color(0.05f, 0.07f, 0.11f, 0.92f); // Dark slate semi-transparente
            Outline outline = widgetGo.AddComponent<Outline>();
            outline.effectColor = new Color(1f, 1f, 1f, 0.08f);
            outline.effectDistance = new Vector2(1f, -1f);

            // Este é o componente de script que controla a atualização em tempo real da UI
            bl_LansaFenRankedLobbyWidget widgetScript = widgetGo.AddComponent<bl_LansaFenRankedLobbyWidget>();

            // Faixa lateral (Accent Bar) para visual elegante e mais largo
            GameObject barGo = new GameObject("AccentBar", typeof(RectTransform), typeof(Image));
            barGo.transform.SetParent(widgetGo.transform, false);
            RectTransform barRT = barGo.GetComponent<RectTransform>();
            // Anchors span the full height at x 0, so the bar is 3.5 px wide and as tall as the
            // card, whatever its height.
            barRT.anchorMin = new Vector2(0f, 0f);
            barRT.anchorMax = new Vector2(0f, 1f);
            barRT.pivot = new Vector2(0f, 0.5f);
            barRT.anchoredPosition = Vector2.zero;
            barRT.sizeDelta = new Vector2(3.5f, 0f); // Levemente mais largo para aparência premium
            Image barImg = barGo.GetComponent<Image>();
            barImg.color = new Color(1f, 0.75f, 0.1f, 1f);
            widgetScript.AccentBarImage = barImg;

            // Cabeçalho discreto
            GameObject headerGo = new GameObject("HeaderLabel", typeof(RectTransform), typeof(TextMeshProUGUI));
            headerGo.transform.SetParent(widgetGo.transform, false);
            RectTransform headerRT = headerGo.GetComponent<RectTransform>();
            headerRT.anchorMin = new Vector2(0f, 1f);
            headerRT.anchorMax = new Vector2(1f, 1f);
            headerRT.pivot = new Vector2(0f, 1f);
            // The header starts 14 px from the left, clear of the 3.5 px bar, and its -24 width
            // makes it 248 - 24 = 224 px wide.
            headerRT.anchoredPosition = new Vector2(14f, -5f);
            headerRT.sizeDelta = new Vector2(-24f, 13f);
            TextMeshProUGUI headerTMP = headerGo.GetComponent<TextMeshProUGUI>();
            headerTMP.fontSize = 8.5f;
            headerTMP.fontStyle = FontStyles.Bold;
            headerTMP.text = "<color=#FFB800>// TEMPORADA 1</color>  <color=#555555>•</color>  <color=#888888>MODO COMPETITIVO</color>";

            // Backdrop para o Emblema de Rank (badge backdrop escuro e discreto)
            GameObject backG = new GameObject("BadgeBacking", typeof(RectTransform), typeof(Image));
            // Created before the badge, so as an earlier sibling it draws beneath it.
            backG.transform.SetParent(widgetGo.transform, false);
            RectTransform backRT = backG.GetComponent<RectTransform>();
            backRT.anchorMin = new Vector2(0f, 0.5f);
            backRT.anchorMax = new Vector2(0f, 0.5f);
            backRT.pivot = new Vector2(0f, 0.5f);
            backRT.anchoredPosition = new Vector2(10f, -5f);
            // Backing (48x48) and badge (46x46) share the left-middle anchor, x 10 and y -5. The
            // backing spans 10 to 58 px and the badge 10 to 56 px, so the backing shows 2 px to
            // the right and 1 px above and below.
            backRT.sizeDelta = new Vector2(48f, 48f);
            Image backImg = backG.GetComponent<Image>();
            backImg.color = new Color(0.1f, 0.14f, 0.2f, 0.65f);

            // Emblema de Rank (Sprite)
            GameObject badgeGo = new GameObject("RankBadge", typeof(RectTransform), typeof(Image));
            badgeGo.transform.SetParent(widgetGo.transform, false);
            RectTransform badgeRT = badgeGo.GetComponent<RectTransform>();
            badgeRT.anchorMin = new Vector2(0f, 0.5f);
            badgeRT.anchorMax = new Vector2(0f, 0.5f);
            badgeRT.pivot = new Vector2(0f, 0.5f);
            badgeRT.anchoredPosition = new Vector2(10f, -5f);
            badgeRT.sizeDelta = new Vector2(46f, 46f);
            Image badgeImg = badgeGo.GetComponent<Image>();
            badgeImg.preserveAspect = true;
            badgeImg.color = Color.white; // Garante cores originais sem tint de fundo

            // Define o sprite inicial do emblema de rank no carregamento do lobby
            if (bl_LansaFenRankedManager.Instance != null)
            {
                // Sprite index 0 is only the starting image; if the manager returns null, the
                // Image keeps no sprite here.
                Sprite currentRankSprite = bl_LansaFenRankedManager.Instance.GetRankedSprite(0);
                if (currentRankSprite != null)
                {
                    badgeImg.sprite = currentRankSprite;
                    badgeImg.enabled = true;
                }
            }

            widgetScript.RankBadgeImage = badgeImg;

            // Título do Rank (Specialized RankText)
            GameObject rankTitleGo = new GameObject("RankName", typeof(RectTransform), typeof(TextMeshProUGUI));
            rankTitleGo.transform.SetParent(widgetGo.transform, false);
            RectTransform rankTitleRT = rankTitleGo.GetComponent<RectTransform>();
            rankTitleRT.anchorMin = new Vector2(0f, 0.5f);
            rankTitleRT.anchorMax = new Vector2(1f, 0.5f);
            rankTitleRT.pivot = new Vector2(0f, 0.5f);
            // The three text rows share x 66 and width 248 - 74 = 174 px, ending 8 px from the
            // right edge. Their y offsets of 7, -8 and -22 from the card's middle stack them top
            // to bottom.
            rankTitleRT.anchoredPosition = new Vector2(66f, 7f);
            rankTitleRT.sizeDelta = new Vector2(-74f, 16f);
            TextMeshProUGUI rankTitleTMP = rankTitleGo.GetComponent<TextMeshProUGUI>();
            rankTitleTMP.fontSize = 12.5f;
            rankTitleTMP.fontStyle = FontStyles.Bold;
            rankTitleTMP.alignment = TextAlignmentOptions.Left;
            // Ellipsis cuts a long rank name with dots instead of letting it run past the 174 px
            // row.
            rankTitleTMP.overflowMode = TextOverflowModes.Ellipsis;
            rankTitleTMP.color = new Color(1f, 0.75f, 0.1f); // Amber gold
            rankTitleTMP.text = "CALIBRANDO (0/5)";
            widgetScript.RankNameText = rankTitleTMP;

            // Título de Score Atual (Specialized ScoreBoardText)
            GameObject rankScoreGo = new GameObject("RankScore", typeof(RectTransform), typeof(TextMeshProUGUI));
            rankScoreGo.transform.SetParent(widgetGo.transform, false);
            RectTransform rankScoreRT = rankScoreGo.GetComponent<RectTransform>();
            rankScoreRT.anchorMin = new Vector2(0f, 0.5f);
            rankScoreRT.anchorMax = new Vector2(1f, 0.5f);
            rankScoreRT.pivot = new Vector2(0f, 0.5f);
            rankScoreRT.anchoredPosition = new Vector2(66f, -8f);
            rankScoreRT.sizeDelta = new Vector2(-74f, 16f);
            TextMeshProUGUI rankScoreTMP = rankScoreGo.GetComponent<TextMeshProUGUI>();
            rankScoreTMP.fontSize = 12.5f;
            rankScoreTMP.fontStyle = FontStyles.Bold;
            rankScoreTMP.alignment = TextAlignmentOptions.Left;
            rankScoreTMP.color = Color.white;
            rankScoreTMP.text = "<b>1,200</b> <size=10><color=#AAAAAA>RP</color></size>";
            widgetScript.RankScoreText = rankScoreTMP;

            // Registro de Vitórias/Derrotas (Win/Loss counts)
            GameObject wlGo = new GameObject("WinLoss", typeof(RectTransform), typeof(TextMeshProUGUI));
            wlGo.transform.SetParent(widgetGo.transform, false);
            RectTransform wlRT = wlGo.GetComponent<RectTransform>();
            wlRT.anchorMin = new Vector2(0f, 0.5f);
            wlRT.anchorMax = new Vector2(1f, 0.5f);
            wlRT.pivot = new Vector2(0f, 0.5f);
            wlRT.anchoredPosition = new Vector2(66f, -22f); // Posicionado na terceira linha
            wlRT.sizeDelta = new Vector2(-74f, 14f);
            TextMeshProUGUI wlTMP = wlGo.GetComponent<TextMeshProUGUI>();
            wlTMP.fontSize = 9.5f;
            wlTMP.alignment = TextAlignmentOptions.Left;
            wlTMP.text = "<color=#81C784><b>0</b>V</color> <color=#555555>|</color> <color=#E57373><b>0</b>D</color>  <color=#888888>(0% WR)</color>";
            widgetScript.WinLossText = wlTMP;

            // Barra de progresso na base do widget
            GameObject progBg = new GameObject("ProgressBg", typeof(RectTransform), typeof(Image));
            progBg.transform.SetParent(widgetGo.transform, false);
            RectTransform prBgRT = progBg.GetComponent<RectTransform>();
            prBgRT.anchorMin = new Vector2(0f, 0f);
            prBgRT.anchorMax = new Vector2(1f, 0f);
            prBgRT.pivot = new Vector2(0f, 0f);
            prBgRT.anchoredPosition = Vector2.zero;
            // Stretched along the card's bottom edge with height 3, so the bar always spans the
            // card's full width.
            prBgRT.sizeDelta = new Vector2(0f, 3f); // Barra um pouco mais grossa
            Image prBgImg = progBg.GetComponent<Image>();
            prBgImg.color = new Color(0.12f, 0.16f, 0.24f, 0.8f);

            GameObject progFill = new GameObject("ProgressFill", typeof(RectTransform), typeof(Image));
            progFill.transform.SetParent(progBg.transform, false);
            RectTransform prFillRT = progFill.GetComponent<RectTransform>();
            prFillRT.anchorMin = new Vector2(0f, 0f);
            // With a zero size delta, the fill's width is anchorMax.x times the bar width: 0.5 of
            // the 248 px bar gives 124 px.
            prFillRT.anchorMax = new Vector2(0.5f, 1f); // 50%
            prFillRT.pivot = new Vector2(0f, 0.5f);
            prFillRT.anchoredPosition = Vector2.zero;
            prFillRT.sizeDelta = Vector2.zero;
            Image prFillImg = progFill.GetComponent<Image>();
            prFillImg.color = new Color(1f, 0.75f, 0.1f, 0.95f);
            widgetScript.ProgressFillImage = prFillImg;

            // Adiciona botão no widget para abrir o modal
            Button widgetBtn = widgetGo.AddComponent<Button>();
            // Clicks on the card's Image, or on any child that takes raycasts, reach this Button,
            // so the whole card calls ToggleDetailsModal.
            widgetBtn.onClick.AddListener(() => widgetScript.ToggleDetailsModal());

            // 2. Cria o Modal de Histórico e Regras
            GameObject modal = CreateRankedDetailsModal(parent, widgetScript);
            widgetScript.DetailsModal = modal;
            // Assigned before hiding, so the widget holds a reference even though the modal starts
            // inactive.
            modal.SetActive(false);

            Debug.Log("[LansaFen Ranked] Widget de Ranked profissional injetado no Lobby!");
        }

        GameObject CreateRankedDetailsModal(Transform parent, bl_LansaFenRankedLobbyWidget widgetScript)
        {
            // Painel do Modal centralizado no Canvas de Lobby
            GameObject modal = new GameObject("LansaFen_Ranked_Details_Modal", typeof(RectTransform), typeof(Image));
            modal.transform.SetParent(parent, false);
            RectTransform modalRT = modal.GetComponent<RectTransform>();
            // The modal's children below keep the default center anchors, so their
            // anchoredPosition values are offsets from the modal's center, within ±310 by ±225.
            modalRT.anchorMin = new Vector2(0.5f, 0.5f);
            modalRT.anchorMax = new Vector2(0.5f, 0.5f);
            modalRT.pivot = new Vector2(0.5f, 0.5f);
            modalRT.sizeDelta = new Vector2(620f, 450f); // Tamanho generoso
            modalRT.anchoredPosition = Vector2.zero;

            Image modalImg = modal.GetComponent<Image>();
            modalImg.color = new Color(0.06f, 0.08f, 0.12f, 0.98f); // Fundo dark slate sólido
            Outline outline = modal.AddComponent<Outline>();
            outline.effectColor = new Color(1f, 1f, 1f, 0.12f);
            outline.effectDistance = new Vector2(1f, -1f);

            // Título central do Modal
            GameObject titleGo = new GameObject("Header", typeof(RectTransform), typeof(TextMeshProUGUI));
            titleGo.transform.SetParent(modal.transform, false);
            RectTransform titleRT = titleGo.GetComponent<RectTransform>();
            // The title is centered at 195 with height 30, so it spans 180 to 210, 15 px below the
            // modal's top edge at 225.
            titleRT.anchoredPosition = new Vector2(0f, 195f);
            titleRT.sizeDelta = new Vector2(560f, 30f);
            TextMeshProUGUI titleTMP = titleGo.GetComponent<TextMeshProUGUI>();
            titleTMP.text = "// HISTÓRICO COMPETITIVO — CF WELSANOR //";
            titleTMP.fontSize = 15f;
            titleTMP.fontStyle = FontStyles.Bold;
            titleTMP.alignment = TextAlignmentOptions.Center;
            titleTMP.color = new Color(1f, 0.75f, 0.1f); // Amber

            // Botão X de fechar modal
            GameObject closeBtnGo = new GameObject("CloseBtn", typeof(RectTransform), typeof(Image), typeof(Button));
            closeBtnGo.transform.SetParent(modal.transform, false);
            RectTransform closeRT = closeBtnGo.GetComponent<RectTransform>();
            // The close button is centered at x 285 with width 26, so it spans 272 to 298, 12 px
            // inside the right edge at 310, on the title's line.
            closeRT.anchoredPosition = new Vector2(285f, 195f);
            closeRT.sizeDelta = new Vector2(26f, 26f);
            Image closeImg = closeBtnGo.GetComponent<Image>();
            closeImg.color = new Color(0.85f, 0.25f, 0.25f);
            Button closeBtn = closeBtnGo.GetComponent<Button>();
            // Closing only deactivates the modal, so its contents stay in place for the next time
            // it is shown.
            closeBtn.onClick.AddListener(() => modal.SetActive(false));

            GameObject closeTxtGo = new GameObject("X", typeof(RectTransform), typeof(TextMeshProUGUI));
            closeTxtGo.transform.SetParent(closeBtnGo.transform, false);
            TextMeshProUGUI closeTxtTMP = closeTxtGo.GetComponent<TextMeshProUGUI>();
            closeTxtTMP.text = "✕";
            closeTxtTMP.alignment = TextAlignmentOptions.Center;
            closeTxtTMP.fontSize = 13f;
            closeTxtTMP.fontStyle = FontStyles.Bold;
            closeTxtTMP.color = Color.white;

            // Faixa de Regras do Ranqueado (Info strip)
            GameObject stripGo = new GameObject("RulesStrip", typeof(RectTransform), typeof(Image));
            stripGo.transform.SetParent(modal.transform, false);
            RectTransform stripRT = stripGo.GetComponent<RectTransform>();
            // The rules strip at 164 (152 to 176) and the table header at 136 (124 to 148) follow
            // the title downward, each with a 4 px gap.
            stripRT.anchoredPosition = new Vector2(0f, 164f);
            stripRT.sizeDelta = new Vector2(590f, 24f);
            Image stripImg = stripGo.GetComponent<Image>();
            stripImg.color = new Color(0.1f, 0.13f, 0.19f, 0.7f);

            GameObject stripTxtGo = new GameObject("RulesText", typeof(RectTransform), typeof(TextMeshProUGUI));
            stripTxtGo.transform.SetParent(stripGo.transform, false);
            RectTransform stripTxtRT = stripTxtGo.GetComponent<RectTransform>();
            stripTxtRT.anchorMin = Vector2.zero;
            stripTxtRT.anchorMax = Vector2.one;
            stripTxtRT.sizeDelta = Vector2.zero;
            TextMeshProUGUI stripTxtTMP = stripTxtGo.GetComponent<TextMeshProUGUI>();
            stripTxtTMP.fontSize = 10f;
            stripTxtTMP.alignment = TextAlignmentOptions.Center;
            stripTxtTMP.color = new Color(0.85f, 0.85f, 0.85f);
            stripTxtTMP.text = "Todas as partidas são Ranqueadas  •  Vitória: <color=#81C784><b>+25 a +40 RP</b></color>  •  Derrota: <color=#E57373><b>-18 RP</b></color>";

            // Cabeçalho da Tabela do Histórico
            GameObject headerRowGo = new GameObject("TableHeader", typeof(RectTransform), typeof(Image));
            headerRowGo.transform.SetParent(modal.transform, false);
            RectTransform headerRowRT = headerRowGo.GetComponent<RectTransform>();
            headerRowRT.anchoredPosition = new Vector2(0f, 136f);
            headerRowRT.sizeDelta = new Vector2(590f, 24f);
            Image headerRowImg = headerRowGo.GetComponent<Image>();
            headerRowImg.color = new Color(0.12f, 0.16f, 0.24f, 0.95f);

            // The three arrays are read with the same index, so they must keep the same length as
            // headerNames.
            string[] headerNames = { "RESULTADO", "RP", "PONTUAÇÃO", "K / D (HS)", "MODO & MAPA" };
            // Positions are measured from the header row's left edge. Each column ends before the
            // next begins (16 + 85 = 101, before 105), and the last ends at 430 + 145 = 575, 15 px
            // short of 590.
            float[] headerPos = { 16f, 105f, 195f, 295f, 430f };
            float[] headerWidths = { 85f, 85f, 90f, 130f, 145f };

            for (int i = 0; i < headerNames.Length; i++)
            {
                GameObject colHeader = new GameObject(string.Format("Col_{0}", i), typeof(RectTransform), typeof(TextMeshProUGUI));
                colHeader.transform.SetParent(headerRowGo.transform, false);
                RectTransform colRT = colHeader.GetComponent<RectTransform>();
                colRT.anchorMin = new Vector2(0f, 0.5f);
                colRT.anchorMax = new Vector2(0f, 0.5f);
                colRT.pivot = new Vector2(0f, 0.5f);
                colRT.anchoredPosition = new Vector2(headerPos[i], 0f);
                colRT.sizeDelta = new Vector2(headerWidths[i], 22f);
                TextMeshProUGUI colTMP = colHeader.GetComponent<TextMeshProUGUI>();
                colTMP.fontSize = 10f;
                colTMP.fontStyle = FontStyles.Bold;
                colTMP.color = new Color(1f, 0.75f, 0.1f);
                colTMP.text = headerNames[i];
                colTMP.alignment = TextAlignmentOptions.MidlineLeft;
            }

            // ScrollView das partidas
            GameObject scrollGo = new GameObject("HistoryScrollView", typeof(RectTransform), typeof(Image), typeof(ScrollRect), typeof(RectMask2D));
            scrollGo.transform.SetParent(modal.transform, false);
            RectTransform scrollRT = scrollGo.GetComponent<RectTransform>();
            // The viewport is centered at -26 with height 280, so it spans -166 to 114. That is 10
            // px below the table header's bottom at 124 and 59 px above the modal's bottom.
            scrollRT.anchoredPosition = new Vector2(0f, -26f); // Mais abaixo da tabela
            scrollRT.sizeDelta = new Vector2(590f, 280f);
            Image scrollImg = scrollGo.GetComponent<Image>();
            scrollImg.color = new Color(0.04f, 0.05f, 0.08f, 0.4f);
            // No viewport is assigned, so ScrollRect uses its own RectTransform, which RectMask2D
            // clips to 590x280.
            ScrollRect sr = scrollGo.GetComponent<ScrollRect>();
            sr.horizontal = false;
            sr.vertical = true;
            sr.movementType = ScrollRect.MovementType.Clamped;

            // Content dentro do ScrollView
            GameObject contentGo = new GameObject("Content", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            contentGo.transform.SetParent(scrollGo.transform, false);
            RectTransform contentRT = contentGo.GetComponent<RectTransform>();
            // Top-stretched anchors with a top pivot make the content as wide as the viewport, and
            // it grows only downward as it gets taller.
            contentRT.anchorMin = new Vector2(0f, 1f);
            contentRT.anchorMax = new Vector2(1f, 1f);
            contentRT.pivot = new Vector2(0.5f, 1f);
            contentRT.anchoredPosition = Vector2.zero;
            contentRT.sizeDelta = new Vector2(0f, 0f);

            VerticalLayoutGroup layout = contentGo.GetComponent<VerticalLayoutGroup>();
            layout.childControlWidth = true;
            // With childControlHeight off, each row keeps its own height, while its width is
            // forced to the content's width.
            layout.childControlHeight = false;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            layout.spacing = 3f; // Espaçamento entre linhas
            layout.padding = new RectOffset(0, 0, 4, 4);

            ContentSizeFitter fitter = contentGo.GetComponent<ContentSizeFitter>();
            // The fitter sets the content height to the layout's preferred height. For 5 rows of
            // 30 px that is 4 + 150 + 4 × 3 + 4 = 170, under 280, so Clamped leaves nothing to
            // scroll.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            sr.content = contentRT;

            // Texto vazio no centro (se não houver matches)
            GameObject emptyTxtGo = new GameObject("EmptyText", typeof(RectTransform), typeof(TextMeshProUGUI));
            // Parented to the scroll view, not Content, so the layout group ignores it and it
            // fills the whole viewport; it starts hidden.
            emptyTxtGo.transform.SetParent(scrollGo.transform, false);
            RectTransform emptyTxtRT = emptyTxtGo.GetComponent<RectTransform>();
            emptyTxtRT.anchorMin = Vector2.zero;
            emptyTxtRT.anchorMax = Vector2.one;
            emptyTxtRT.sizeDelta = Vector2.zero;
            TextMeshProUGUI emptyTxtTMP = emptyTxtGo.GetComponent<TextMeshProUGUI>();
            emptyTxtTMP.fontSize = 12f;
            emptyTxtTMP.alignment = TextAlignmentOptions.Center;
            emptyTxtTMP.color = new Color(0.7f, 0.7f, 0.7f);
            emptyTxtTMP.text = "Nenhuma partida ranqueada encontrada nesta temporada.\nJogue sua primeira partida para registrar seu histórico competitivo!";
            emptyTxtGo.SetActive(false);

            // Inscreve visual na classe
            widgetScript.HistoryContainer = contentGo.transform;
            widgetScript.EmptyHistoryText = emptyTxtTMP;

            return modal;
        }
    }
}
