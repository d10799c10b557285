/*
 * Shows a level's icon, name and number, skipping any image or text reference left unassigned.
 */
using ZENDAVO.Addon.LevelManager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.GameResumePro
{
    public class bl_GRLevelBox : MonoBehaviour
    {
        public Image levelIcon;
        public TextMeshProUGUI levelNameText;
        public TextMeshProUGUI levelNumberText;
        public GameObject effectUI;

        public void Set(LevelInfo level)
        {
            if (levelIcon != null) levelIcon.sprite = level.Icon;
            if (levelNameText != null) levelNameText.text = level.Name;
            if (levelNumberText != null) levelNumberText.text = level.LevelID.ToString();
            // Turning the effect off and then on restarts whatever runs on enable, so it plays
            // again on every Set.
            effectUI.SetActive(false);
            effectUI.SetActive(true);
        }
    }
}
