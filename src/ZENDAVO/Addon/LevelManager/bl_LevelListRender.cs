/*
 * Fills one row of a level list from a LevelInfo and a score: icon, name in capitals, XP needed, a
 * dimmed look unless the level is reached, and a current-level mark. A null info gives a blank row
 * named "Level". A row for the current level asks its list to snap to it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.LevelManager
{
    public class bl_LevelListRender : MonoBehaviour
    {
        [SerializeField] private Image Icon = null;
        [SerializeField] private TextMeshProUGUI NameText = null;
        [SerializeField] private TextMeshProUGUI XpText = null;
        [SerializeField] private CanvasGroup canvasGroup = null;
        public GameObject CurrentMarkUI = null;

        public void Set(LevelInfo info, int score, bl_LevelList manager)
        {
            if (Icon != null)
            {
                var icon = info?.GetIcon();
                Icon.sprite = icon;
                // A missing icon is made fully transparent instead of drawing an empty white
                // image.
                Icon.color = icon != null ? Color.white : new Color(1,1,1,0);
            }

            if (NameText != null)
            {
                NameText.enableAutoSizing = true;
                NameText.fontSizeMin = 6;
                NameText.fontSizeMax = 9;
                // Names auto-size between 6 and 9 points, and XP text between 6 and 11.
                NameText.text = info != null ? info.Name.ToUpper() : "";
            }

            if (XpText != null)
            {
                XpText.enableAutoSizing= true;
                XpText.fontSizeMin = 6;
                XpText.fontSizeMax = 11;
                XpText.text = (info != null ? info.ScoreNeeded.ToString() : "0") + "XP";
            }

            gameObject.name = info != null ? info.Name : "Level";

            if (info != null && info.IsReached(score))
            {
                if (canvasGroup != null)
                {
                    canvasGroup.alpha = 1;
                }
            }
            else
            {
                if (canvasGroup != null)
                {
                    // Levels not yet reached are drawn at 30% opacity.
                    canvasGroup.alpha = 0.3f;
                }
            }

            bool current = info != null && info.IsCurrentLevel(score);
            if (current)
            {
                // The manager must be non-null whenever this row is the current level.
                manager.SnapTo((RectTransform)transform);
            }

            if (CurrentMarkUI != null)
            {
                CurrentMarkUI.SetActive(current);
            }
        }
    }
}
