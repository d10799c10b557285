/*
 * One row of the admin news list. It shows a post's title, summary, end date and banner, and
 * passes delete or edit requests for that post to the list and the creator.
 */
using ZENDAVO.ULogin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.News
{
    public class bl_AdminNewListBinding : MonoBehaviour
    {
        [SerializeField] private RawImage bannerImg = null;
        [SerializeField] private TextMeshProUGUI titleText = null;
        [SerializeField] private TextMeshProUGUI shortBodyText = null;
        [SerializeField] private TextMeshProUGUI endDateText = null;
        [SerializeField] private GameObject imgLoading = null;

        private NewsModel newsModel;

        /// <summary>
        /// The banner is fetched with caching on, so rows sharing an image URL can reuse a finished
        /// download. The loading marker stays on until the callback, which also fires when the
        /// download fails.
        /// </summary>
        public void Setup(NewsModel news)
        {
            this.newsModel = news;
            titleText.text = news.title;
            shortBodyText.text = news.short_body;
            endDateText.text = news.end_date == "0" ? "Never" : news.end_date;
            imgLoading.SetActive(true);
            news.GetTexture(this, true, (img) => 
            { 
                bannerImg.texture = img; 
                imgLoading.SetActive(false); 
            });
        }

        public void Delete()
        {
            bl_AdminWindowManager.ShowConfirmationWindow("Are you sure to delete this post?", () => 
            {
                bl_AdminNewsList.Instance.DeleteNew(this.newsModel);
            });
        }

        /// <summary>
        /// The creator is searched under the root including inactive objects, because it may sit in
        /// a hidden window; it is filled before its window is opened.
        /// </summary>
        public void Edit()
        {
            var newCreator = transform.root.GetComponentInChildren<bl_AdminNewsCreator>(true);
            newCreator?.SetupNewModel(this.newsModel);
            bl_AdminNewsManager.Instance.OpenWindow("creator");
        }
    }
}
