/*
 * Builds the competitive mode's runtime objects from code rather than from scene setup. A hook
 * that runs before the first scene loads subscribes to scene loading, unless a settings asset
 * exists and turns the feature off. From then on, every loaded scene gets a competitive manager if
 * none is found, and the scene's lowercased name decides what else is added. Menu and lobby scenes
 * get a matchmaking button. Other scenes, apart from login, admin, ranking and customization ones,
 * get a top HUD and a hidden result panel. Each piece is added only when no object of its type is
 * present, so reloading a scene does not duplicate it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;

namespace ZENDAVO.Addons.Competitive
{
    public static class bl_CompetitiveBootstrapper
    {
        /// <summary>
        /// Unity calls this once per run, before the first scene loads, so the sceneLoaded
        /// subscription already covers the first scene. A missing settings instance counts as
        /// enabled. The subscription is never removed, so it lasts for the whole run.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void InitializeAutonomousSystem()
        {
            // Verifica nas configurações se o usuário desativou esta função
            var settings = bl_CompetitiveSettings.Instance;
            if (settings != null && !settings.enableAutoBootstrapper)
            {
                Debug.Log("[Competitive System] Bootstrapper DESATIVADO pelo CompetitiveSettings.");
                return;
            }

            Debug.Log("[Competitive System] Iniciando modo Autônomo...");

            // Escuta o carregamento de cenas para injetar a UI
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// Runs for every scene load, single or additive, because mode is not checked. Settings are
        /// read again on each load, and a null instance lets both injections run.
        /// </summary>
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            var settings = bl_CompetitiveSettings.Instance;

            // Garante que o Manager Competitivo está vivo em todas as cenas
            EnsureManagerExists();

            // Cenas de menu/lobby recebem o Matchmaking; mapas de gameplay recebem a UI de fim de partida.
            string sceneName = scene.name.ToLower();
            // Matching is by substring on the lowercased name. For example, "MainMenu" becomes
            // "mainmenu" and gets the lobby button, and "CustomizationRoom" contains "customiz"
            // and gets only the manager. Any other name, such as "Desert_Map", is treated as
            // gameplay.
            if (sceneName.Contains("menu") || sceneName.Contains("lobby"))
            {
                if (settings == null || settings.injectLobbyMatchmakingButton)
                {
                    InjectLobbyUI();
                }
            }
            else if (!sceneName.Contains("login") && !sceneName.Contains("admin") && !sceneName.Contains("ranking") && !sceneName.Contains("customiz"))
            {
                // É um mapa real (gameplay)
                if (settings == null || settings.injectEndGameUI)
                {
                    InjectEndGameUI();
                }
            }
        }

        private static void EnsureManagerExists()
        {
            // FindObjectOfType only sees active objects, so an inactive manager already in the
            // scene does not stop another one from being created here.
            if (Object.FindObjectOfType<bl_CompetitiveManager>() == null)
            {
                GameObject managerObj = new GameObject("bl_CompetitiveManager_Autonomous");
                // The master's RPC_ReceiveMatchResult needs a PhotonView; every client makes the
                // manager this way, so a fixed scene view id reaches each client's manager.
                managerObj.AddComponent<PhotonView>().ViewID = 999;
                managerObj.AddComponent<bl_CompetitiveManager>();
                Debug.Log("[Competitive System] Manager Autônomo Injetado.");
            }
        }

        private static void InjectLobbyUI()
        {
            // Uses whichever active Canvas Unity returns first, so with several canvases the
            // button can end up on any of them. Without a canvas, nothing is injected for this
            // scene.
            Canvas canvas = Object.FindObjectOfType<Canvas>();
            if (canvas == null) return; // Não achou canvas no lobby

            if (Object.FindObjectOfType<bl_CompetitiveMatchmaking>() == null)
            {
                // Cria a estrutura visual via código (UGUI)
                GameObject btnObj = new GameObject("Auto_Matchmaking_Btn");
                btnObj.transform.SetParent(canvas.transform, false);

                // Adding a RectTransform replaces the new object's plain Transform, which UGUI
                // layout and anchoring need.
                RectTransform rt = btnObj.AddComponent<RectTransform>();
                // Posicionar na parte inferior-centro (aproximando da área Central/Jogar do Lobby)
                rt.anchorMin = new Vector2(0.5f, 0f);
                rt.anchorMax = new Vector2(0.5f, 0f);
                rt.pivot = new Vector2(0.5f, 0f);
                // Anchors and pivot all sit at the canvas's bottom centre, so the 280×60 button is
                // centred horizontally with its bottom edge 150 units above the canvas bottom.
                rt.anchoredPosition = new Vector2(0, 150f);
                rt.sizeDelta = new Vector2(280, 60);

                // Cor de fundo tipo laranja neon energético
                Image bg = btnObj.AddComponent<Image>();
                bg.color = new Color(1f, 0.65f, 0f, 0.95f);

                // Adiciona um contorno (Outline)
                Outline outline = btnObj.AddComponent<Outline>();
                outline.effectColor = new Color(1f, 1f, 1f, 0.5f);
                outline.effectDistance = new Vector2(2f, -2f);

                Button btn = btnObj.AddComponent<Button>();

                // Texto
                GameObject txtObj = new GameObject("Text");
                txtObj.transform.SetParent(btnObj.transform, false);
                RectTransform txtRt = txtObj.AddComponent<RectTransform>();
                // Anchors spanning 0 to 1 with a zero sizeDelta make the label fill the button
                // exactly, whatever size the button has.
                txtRt.anchorMin = Vector2.zero;
                txtRt.anchorMax = Vector2.one;
                txtRt.sizeDelta = Vector2.zero;

                TextMeshProUGUI tmp = txtObj.AddComponent<TextMeshProUGUI>();
                tmp.text = "JOGAR COMPETITIVO";
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.color = Color.white;
                tmp.fontSize = 22;
                tmp.fontStyle = FontStyles.Bold;

                // Sombra na fonte
                Shadow txtShadow = txtObj.AddComponent<Shadow>();
                txtShadow.effectColor = new Color(0, 0, 0, 0.8f);
                txtShadow.effectDistance = new Vector2(1f, -1f);

                // Adiciona a lógica
                bl_CompetitiveMatchmaking mm = btnObj.AddComponent<bl_CompetitiveMatchmaking>();
                // The click calls StartSearch on the matchmaking component on the same object, so
                // the button and its logic are created and destroyed together.
                btn.onClick.AddListener(mm.StartSearch);

                Debug.Log("[Competitive System] Matchmaking Autônomo Injetado no Lobby.");
            }
        }

        private static void InjectEndGameUI()
        {
            Canvas canvas = Object.FindObjectOfType<Canvas>();
            if (canvas == null) return;

            // 1. HUD Competitivo
            if (Object.FindObjectOfType<bl_CompetitiveHUD>() == null)
            {
                GameObject hudObj = new GameObject("Auto_CompetitiveHUD");
                hudObj.transform.SetParent(canvas.transform, false);
                RectTransform rtHUD = hudObj.AddComponent<RectTransform>();
                rtHUD.anchorMin = new Vector2(0.5f, 1f);
                rtHUD.anchorMax = new Vector2(0.5f, 1f);
                rtHUD.pivot = new Vector2(0.5f, 1f);
                rtHUD.anchoredPosition = new Vector2(0, -10f);
                // Anchored to the canvas's top centre with a top pivot, the 400×60 HUD hangs 10
                // units below the top edge.
                rtHUD.sizeDelta = new Vector2(400, 60);
                hudObj.AddComponent<bl_CompetitiveHUD>();
                Debug.Log("[Competitive System] HUD Autônomo Injetado no Mapa.");
            }

            // 2. EndGame UI
            if (Object.FindObjectOfType<bl_CompetitiveEndGameUI>() == null)
            {
                GameObject endGameObj = new GameObject("Auto_CompetitiveEndGameUI");
                endGameObj.transform.SetParent(canvas.transform, false);
                RectTransform rtEndGame = endGameObj.AddComponent<RectTransform>();
                rtEndGame.anchorMin = new Vector2(0.5f, 0.5f);
                rtEndGame.anchorMax = new Vector2(0.5f, 0.5f);
                rtEndGame.pivot = new Vector2(0.5f, 0.5f);
                rtEndGame.anchoredPosition = new Vector2(0, 0);
                // Centre anchors and pivot with zero offset place the 500×250 result panel in the
                // middle of the canvas.
                rtEndGame.sizeDelta = new Vector2(500, 250);

                Image bg = endGameObj.AddComponent<Image>();
                bg.color = new Color(0.05f, 0.05f, 0.1f, 0.95f);

                Outline outline = endGameObj.AddComponent<Outline>();
                outline.effectColor = new Color(0.2f, 0.6f, 1f, 0.8f);
                outline.effectDistance = new Vector2(3f, -3f);

                // The component sits on the canvas, which stays active: on the hidden panel it would
                // lose its round-end subscription and could not run the result sequence.
                bl_CompetitiveEndGameUI ui = canvas.gameObject.AddComponent<bl_CompetitiveEndGameUI>();
                // Only the title and points labels are assigned below. The other text, icon and
                // bar references stay unset, and the result sequence checks each one for null
                // before using it. Its canvas group comes only from a CanvasGroup already on the
                // canvas, found in its OnEnable; without one, the fades are skipped.
                ui.contentPanel = endGameObj;

                // Criar textos dentro do Painel
                // -- Título
                GameObject titleObj = new GameObject("Title");
                titleObj.transform.SetParent(endGameObj.transform, false);
                RectTransform rtTitle = titleObj.AddComponent<RectTransform>();
                rtTitle.anchorMin = new Vector2(0.5f, 1f);
                rtTitle.anchorMax = new Vector2(0.5f, 1f);
                rtTitle.pivot = new Vector2(0.5f, 1f);
                // The title hangs 20 units below the panel top. The points label below sits in an
                // 80-tall box 10 units under the centre, which leaves room for the extra coin line
                // the result sequence can append.
                rtTitle.anchoredPosition = new Vector2(0, -20f);
                rtTitle.sizeDelta = new Vector2(450, 50);
                TextMeshProUGUI tmpTitle = titleObj.AddComponent<TextMeshProUGUI>();
                tmpTitle.alignment = TextAlignmentOptions.Center;
                tmpTitle.fontSize = 32;
                tmpTitle.fontStyle = FontStyles.Bold;
                ui.resultTitleText = tmpTitle;
                Shadow titleShadow = titleObj.AddComponent<Shadow>();
                titleShadow.effectColor = new Color(0, 0, 0, 0.8f);
                titleShadow.effectDistance = new Vector2(2f, -2f);

                // -- Pontos
                GameObject pointsObj = new GameObject("Points");
                pointsObj.transform.SetParent(endGameObj.transform, false);
                RectTransform rtPoints = pointsObj.AddComponent<RectTransform>();
                rtPoints.anchorMin = new Vector2(0.5f, 0.5f);
                rtPoints.anchorMax = new Vector2(0.5f, 0.5f);
                rtPoints.pivot = new Vector2(0.5f, 0.5f);
                rtPoints.anchoredPosition = new Vector2(0f, -10f);
                rtPoints.sizeDelta = new Vector2(400, 80);
                TextMeshProUGUI tmpPoints = pointsObj.AddComponent<TextMeshProUGUI>();
                tmpPoints.alignment = TextAlignmentOptions.Center;
                tmpPoints.fontSize = 38;
                tmpPoints.fontStyle = FontStyles.Bold;
                ui.pointsChangeText = tmpPoints;
                Shadow pointsShadow = pointsObj.AddComponent<Shadow>();
                pointsShadow.effectColor = new Color(0, 0, 0, 0.9f);
                pointsShadow.effectDistance = new Vector2(3f, -3f);

                // The component's OnEnable ran when it was added, before contentPanel was
                // assigned, so it could not hide the panel then. Hiding it here keeps the panel
                // invisible until the result sequence activates it.
                endGameObj.SetActive(false); // Começa oculto
                Debug.Log("[Competitive System] End Game UI Autônomo Injetado no Mapa.");
            }
        }
    }
}
