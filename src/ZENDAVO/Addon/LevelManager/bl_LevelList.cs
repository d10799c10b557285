using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZENDAVO.Internal;

namespace ZENDAVO.Addon.LevelManager
{
    /// <summary>
    /// The scrolling list of levels; each row is a bl_LevelListRender.
    /// </summary>
    public class bl_LevelList : MonoBehaviour
    {
        public ScrollRect scrollRect;
        /// <summary>The row template (a bl_LevelListRender) and the panel the rows go in.</summary>
        public UIListHandler listHandler;
        /// <summary>The "N / M XP" text and the fill of the progress toward the next level.</summary>
        public TextMeshProUGUI progressText;
        public Image progressFill;

        /// <summary>
        /// Builds one row per level of the level manager, each showing whether the player's all-time
        /// score reaches it; the row of the current level is marked and scrolled to. The progress shows the
        /// score against the next level's (the last level's own at the top).
        /// </summary>
        private void OnEnable()
        {
            listHandler.Clear();
            int score = bl_ZENDAVO.LocalPlayer.Stats.GetAllTimeScore();
            var levels = bl_LevelManager.Instance.Levels;
            foreach (LevelInfo level in levels)
            {
                listHandler.InstatiateAndGet<bl_LevelListRender>().Set(level, score, this);
            }
            int next = levels[Mathf.Min(bl_LevelManager.Instance.GetLevelID(score) + 1, levels.Count - 1)].ScoreNeeded;
            progressText.text = $"{score} / {next} XP";
            progressFill.fillAmount = Mathf.Clamp01((float)score / next);
        }

        /// <summary>
        /// Scrolls the list so the row is at the top of the view.
        /// </summary>
        public void SnapTo(RectTransform target)
        {
            if (scrollRect == null || scrollRect.content == null) return;
            RectTransform content = scrollRect.content;
            content.anchoredPosition = (Vector2)scrollRect.transform.InverseTransformPoint(content.position)
                - (Vector2)scrollRect.transform.InverseTransformPoint(target.position);
        }
    }
}
