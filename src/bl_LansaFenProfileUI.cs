using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZENDAVO.Runtime.Ranked;

/// <summary>
/// Janela de perfil do jogador com o histórico de partidas ranqueadas: uma linha
/// (bl_LansaFenProfileHistoryRow, copiada de RowTemplate) por partida, a mais recente primeiro.
/// A barra do lobby (bl_LobbyTopBar) abre e fecha a janela com Toggle. Sem Window atribuída,
/// uma janela simples é criada sob este objeto.
/// </summary>
public class bl_LansaFenProfileUI : MonoBehaviour
{
    [Header("UI References")]
    public GameObject Window;
    public Transform HistoryContainer;
    [Tooltip("Linha modelo (oculta) copiada para cada partida")]
    public bl_LansaFenProfileHistoryRow RowTemplate;
    public TextMeshProUGUI EmptyText;

    private static bl_LansaFenProfileUI _instance;
    public static bl_LansaFenProfileUI Instance
    {
        get
        {
            if (_instance == null) { _instance = FindObjectOfType<bl_LansaFenProfileUI>(); }
            return _instance;
        }
    }

    private readonly List<GameObject> rows = new List<GameObject>();

    private void Awake()
    {
        if (Window == null) BuildDefaultUI();
        Window.SetActive(false);
    }

    private void OnEnable()
    {
        bl_LansaFenRankedManager.OnRankedDataReceived += OnRankedData;
    }

    private void OnDisable()
    {
        bl_LansaFenRankedManager.OnRankedDataReceived -= OnRankedData;
    }

    /// <summary>Opens the window with the known history (fetching it if none is known yet), or closes it.</summary>
    public void Toggle()
    {
        bool open = !Window.activeSelf;
        Window.SetActive(open);
        bl_LansaFenRankedManager manager = bl_LansaFenRankedManager.Instance;
        if (!open || manager == null) return;

        if (manager.CurrentRanked != null)
        {
            ShowHistory(manager.CurrentRanked);
            return;
        }
        int userId = PlayerPrefs.GetInt("lansafen_user_id", 0);
        string nick = bl_PhotonNetwork.NickName;
        if (userId > 0 || !string.IsNullOrEmpty(nick)) manager.FetchPlayerRanked(userId, nick);
    }

    private void OnRankedData(LansaFenPlayerRankedData data)
    {
        if (Window != null && Window.activeSelf) ShowHistory(data);
    }

    private void ShowHistory(LansaFenPlayerRankedData data)
    {
        foreach (GameObject row in rows) Destroy(row);
        rows.Clear();
        if (data.history != null)
        {
            foreach (LansaFenRankedHistoryItem h in data.history)
            {
                GameObject row = Instantiate(RowTemplate.gameObject, HistoryContainer);
                row.name = "HistoryRow_" + h.id;
                row.SetActive(true);
                row.GetComponent<bl_LansaFenProfileHistoryRow>().Setup(h);
                rows.Add(row);
            }
        }
        if (EmptyText != null) EmptyText.gameObject.SetActive(rows.Count == 0);
    }

    private void BuildDefaultUI()
    {
        Window = NewUI("ProfileWindow", transform, new Vector2(620f, 450f), Vector2.zero);
        Window.AddComponent<Image>().color = new Color(0.06f, 0.08f, 0.12f, 0.98f);
        NewText("Title", Window.transform, new Vector2(560f, 30f), new Vector2(0f, 195f), 15f).text = "// PERFIL — HISTÓRICO RANQUEADO //";

        GameObject list = NewUI("History", Window.transform, new Vector2(590f, 360f), new Vector2(0f, -20f));
        VerticalLayoutGroup layout = list.AddComponent<VerticalLayoutGroup>();
        layout.childControlHeight = false;
        layout.spacing = 3f;
        HistoryContainer = list.transform;

        EmptyText = NewText("EmptyText", Window.transform, new Vector2(560f, 40f), Vector2.zero, 12f);
        EmptyText.text = "Nenhuma partida ranqueada encontrada nesta temporada.";
        EmptyText.gameObject.SetActive(false);

        GameObject template = NewUI("HistoryRowTemplate", Window.transform, new Vector2(580f, 36f), Vector2.zero);
        template.AddComponent<Image>().color = new Color(0.08f, 0.1f, 0.15f, 0.85f);
        RowTemplate = template.AddComponent<bl_LansaFenProfileHistoryRow>();
        RowTemplate.ResultIcon = NewUI("ResultIcon", template.transform, new Vector2(24f, 24f), new Vector2(-272f, 0f)).AddComponent<Image>();
        RowTemplate.ResultText = NewText("ResultText", template.transform, new Vector2(90f, 26f), new Vector2(-200f, 0f), 11f);
        RowTemplate.RPChangeText = NewText("RPChangeText", template.transform, new Vector2(70f, 26f), new Vector2(-115f, 0f), 11f);
        RowTemplate.KDText = NewText("KDText", template.transform, new Vector2(60f, 26f), new Vector2(-50f, 0f), 11f);
        RowTemplate.MapText = NewText("MapText", template.transform, new Vector2(110f, 26f), new Vector2(40f, 0f), 10f);
        RowTemplate.ModeText = NewText("ModeText", template.transform, new Vector2(60f, 26f), new Vector2(130f, 0f), 10f);
        RowTemplate.DateText = NewText("DateText", template.transform, new Vector2(100f, 26f), new Vector2(225f, 0f), 10f);
        template.SetActive(false);
    }

    private static GameObject NewUI(string name, Transform parent, Vector2 size, Vector2 position)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        RectTransform rt = go.GetComponent<RectTransform>();
        rt.sizeDelta = size;
        rt.anchoredPosition = position;
        return go;
    }

    private static TextMeshProUGUI NewText(string name, Transform parent, Vector2 size, Vector2 position, float fontSize)
    {
        TextMeshProUGUI text = NewUI(name, parent, size, position).AddComponent<TextMeshProUGUI>();
        text.fontSize = fontSize;
        text.alignment = TextAlignmentOptions.MidlineLeft;
        text.color = new Color(0.9f, 0.9f, 0.9f);
        return text;
    }
}
