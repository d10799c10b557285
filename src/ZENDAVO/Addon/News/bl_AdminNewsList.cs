/*
 * Admin list of news posts. Each time it is enabled, it fetches up to 10 posts and builds one row
 * per post. Rows ask it to delete posts, after which it fetches again. The loading state is set
 * before each request and cleared by the fetch callback or by a failed delete.
 */
using ZENDAVO.Internal;
using ZENDAVO.ULogin;
using UnityEngine;
using static ZENDAVO.ULogin.bl_AdminWindowManager;

namespace ZENDAVO.Addon.News
{
    public class bl_AdminNewsList : MonoBehaviour
    {
        [SerializeField] private UIListHandler listHandler = null;

        private NewsListModel newsList;

        private static bl_AdminNewsList _Instance;

        private void OnEnable()
        {
            listHandler.Initialize();
            FetchNews();
        }

        public void FetchNews()
        {
            SetLoading(true);

            bl_GameNews.FetchNews(this, 10, (r) =>
            {
                SetLoading(false);

                // 200 carries posts and 204 means there are none, which empties the list; any
                // other code leaves the current rows as they are.
                if (r.HTTPCode == 200)
                {
                    try
                    {
                        newsList = r.FromJson<NewsListModel>(ULoginResult.JsonConversion.AddRoot, "list");
                        InstanceNews();
                    }
                    catch
                    {
                        Debug.LogWarning("Unexpected response: " + r.RawText);
                    }
                }
                else if (r.HTTPCode == 204)
                {
                    listHandler.Clear();
                }
            });
        }

        public void DeleteNew(NewsModel newsModel)
        {
            SetLoading(true);

            bl_GameNews.DeleteNew(this, newsModel.id, (r) =>
            {
                // On success the new fetch turns the loading state off, so it is not cleared here.
                if(r.HTTPCode == 200)
                {
                    FetchNews();
                }
                else
                {
                    Debug.LogWarning($"Couldn't delete the post {newsModel.id}");
                    SetLoading(false);
                }
            });
        }

        public void InstanceNews()
        {
            listHandler.Clear();
            for(int i = 0; i < newsList.list.Count; i++)
            {
                var newModel = newsList.list[i];
                var n = listHandler.InstatiateAndGet<bl_AdminNewListBinding>();
                n.Setup(newModel);
            }
        }

        /// <summary>
        /// Found once with FindObjectOfType and then kept; rows use it to reach the list.
        /// </summary>
        public static bl_AdminNewsList Instance
        {
            get
            {
                if (_Instance == null) { _Instance = FindObjectOfType<bl_AdminNewsList>(); }
                return _Instance;
            }
        }
    }
}
