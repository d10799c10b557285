/*
 * Shows the logged-in user's stored competitive match history as coloured list items, and appends
 * new results to that history. The history is a list of strings on the user's meta data.
 * AddHistoryEntry writes each entry as "W" or "L", the signed point change, the local date and
 * time, and the mode, all separated by '|'. It keeps the list at 10 entries and saves the meta
 * data. RefreshHistory runs on every enable and rebuilds the container from that list, newest
 * first.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addons.Competitive
{
    /// <summary>
    /// Displays a list of recent competitive matches (V/D) in the profile panel.
    /// Reads from the user's meta data where history is stored as '|'-separated entries.
    /// </summary>
    public class bl_CompetitiveMatchHistoryUI : MonoBehaviour
    {
        public Transform historyContainer;
        /// <summary>
        /// The root Image gets the result colour. The TextMeshProUGUI children are filled in
        /// hierarchy order: result, point change, date, mode.
        /// </summary>
        public GameObject historyItemPrefab; // Must have Image + TextMeshProUGUI children

        [Header("CORES")]
        public Color victoryColor = new Color(0.2f, 0.8f, 0.2f, 0.8f);
        public Color defeatColor  = new Color(0.8f, 0.2f, 0.2f, 0.8f);

        private void OnEnable()
        {
            RefreshHistory();
        }

        public void RefreshHistory()
        {
            // When no user is logged in, this returns before clearing, so any items already shown
            // stay as they are.
            if (!bl_DataBase.IsUserLogged)
                return;

            // Limpar histórico atual
            foreach (Transform t in historyContainer)
            {
                // Destroy takes effect at the end of the frame, so the old items are still
                // children while the new ones are added below.
                Destroy(t.gameObject);
            }

            List<string> history = bl_DataBase.Instance.LocalUser.metaData.rawData.CompHistory;

            if (history == null || history.Count == 0)
                return;

            // Iterar de trás para frente (Recentes primeiro)
            for (int i = history.Count - 1; i >= 0; i--)
            {
                string entry = history[i];
                string[] parts = entry.Split('|');
                
                // Entries with fewer than three fields are skipped without notice.
                if (parts.Length >= 3)
                {
                    // Any first field other than "W", including "L", is shown as a defeat.
                    bool won = parts[0] == "W";
                    string changeStr = parts[1];
                    string dateStr = parts[2];
                    // An entry with only three fields is shown with mode "SND".
                    string modeStr = parts.Length > 3 ? parts[3] : "SND";

                    GameObject newItem = Instantiate(historyItemPrefab, historyContainer);
                    // Activated explicitly so that a prefab template kept disabled in the scene
                    // still produces visible items.
                    newItem.SetActive(true);

                    Image bg = newItem.GetComponent<Image>();
                    if (bg != null) bg.color = won ? victoryColor : defeatColor;

                    TextMeshProUGUI[] texts = newItem.GetComponentsInChildren<TextMeshProUGUI>(true);
                    if (texts.Length > 0) texts[0].text = won ? "VITÓRIA" : "DERROTA";
                    if (texts.Length > 1) texts[1].text = changeStr;
                    if (texts.Length > 2) texts[2].text = dateStr;
                    if (texts.Length > 3) texts[3].text = modeStr;
                }
            }
        }

        /// <summary>
        /// Called at the end of a competitive match to save stats persistently.
        /// </summary>
        public static void AddHistoryEntry(bool won, int pointsChange, GameMode mode)
        {
            if (!bl_DataBase.IsUserLogged) return;

            List<string> history = bl_DataBase.Instance.LocalUser.metaData.rawData.CompHistory;
            if (history == null) history = new List<string>();

            // A negative number already carries its '-', so only zero and gains get a sign: 25
            // gives "+25", -18 gives "-18", and 0 gives "+0".
            string sign = pointsChange >= 0 ? "+" : "";
            string entry = $"{(won ? "W" : "L")}|{sign}{pointsChange}|{System.DateTime.Now:dd/MM/yy HH:mm}|{mode}";

            history.Add(entry);

            // Manter máximo de 10 entradas (FIFO)
            if (history.Count > 10)
                history.RemoveAt(0);

            bl_DataBase.Instance.LocalUser.metaData.rawData.CompHistory = history;
            bl_DataBase.Instance.SaveUserMetaData(null);
        }
    }
}
