using System.Collections.Generic;
using TMPro;
using UnityEngine;
using ZENDAVO.Runtime.Ranked;

/// <summary>
/// Janela de perfil do jogador com o histórico de partidas ranqueadas: uma linha
/// (bl_LansaFenProfileHistoryRow, copiada de RowTemplate) por partida, a mais recente primeiro.
/// A barra do lobby (bl_LobbyTopBar) abre e fecha a janela com Toggle.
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
}
