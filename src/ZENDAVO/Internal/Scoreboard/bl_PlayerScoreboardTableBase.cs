using System.Collections.Generic;
using Photon.Realtime;
using TMPro;
using UnityEngine;

/// <summary>
/// One table of the scoreboard: a row per player under content (this object when unset), each a copy of
/// the row template whose first text shows the player's name and the second the score.
/// </summary>
public class bl_PlayerScoreboardTableBase : MonoBehaviour
{
    public Transform content;

    private readonly List<GameObject> rows = new List<GameObject>();

    /// <summary>Replaces the rows with one per player, in the order given.</summary>
    public virtual void SetPlayers(Player[] players, GameObject rowTemplate)
    {
        foreach (GameObject row in rows)
        {
            if (row != null) Destroy(row);
        }
        rows.Clear();
        if (rowTemplate == null) return;

        Transform parent = content != null ? content : transform;
        foreach (Player player in players)
        {
            GameObject row = Instantiate(rowTemplate, parent, false);
            row.name = player.NickName;
            row.SetActive(true);
            TextMeshProUGUI[] texts = row.GetComponentsInChildren<TextMeshProUGUI>(true);
            if (texts.Length > 0) texts[0].text = player.NickName;
            if (texts.Length > 1) texts[1].text = (player.CustomProperties[bl_Extensions.PlayerScoreKey] is int score ? score : 0).ToString();
            rows.Add(row);
        }
    }
}
