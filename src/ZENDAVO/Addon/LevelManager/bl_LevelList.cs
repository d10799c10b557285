using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.LevelManager
{
    /// <summary>
    /// The scrolling list of levels; each row is a bl_LevelListRender.
    /// </summary>
    public class bl_LevelList : MonoBehaviour
    {
        public ScrollRect scrollRect;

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
