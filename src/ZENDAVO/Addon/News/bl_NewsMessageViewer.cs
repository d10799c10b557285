/*
 * Popup that shows a post's title, with its action data as the body, for message-type news
 * actions.
 */
using TMPro;
using UnityEngine;

namespace ZENDAVO.Addon.News
{
    public class bl_NewsMessageViewer : MonoBehaviour
    {
        [SerializeField] private GameObject content = null;
        [SerializeField] private TextMeshProUGUI bodyText = null;
        [SerializeField] private TextMeshProUGUI titleText = null;

        private static bl_NewsMessageViewer _Instance;
        private bool setup = false;

        public void Show(NewsModel newsModel)
        {
            // On the first Show the viewer moves to the root of its parent canvas; with 5 children
            // there, index 5 - 2 = 3 places it just under the last child.
            if (!setup)
            {
                var canvas = GetComponentInParent<Canvas>().transform;
                transform.SetParent(canvas, false);
                transform.SetSiblingIndex(canvas.childCount - 2); // one under the loading screen.
                setup = true;
            }
            titleText.text = newsModel.title;
            bodyText.text = newsModel.action_data;
            SetActive(true);
        }

        public void SetActive(bool active)
        {
            content.SetActive(active);
        }

        public static bl_NewsMessageViewer Instance
        {
            get
            {
                // Located once with FindObjectOfType and then kept.
                if (_Instance == null) { _Instance = FindObjectOfType<bl_NewsMessageViewer>(); }
                return _Instance;
            }
        }
    }
}
