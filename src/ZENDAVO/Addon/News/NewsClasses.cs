/*
 * Data types for news posts. NewCreateRequest copies a post's fields into a WWWForm for the
 * server. NewsModel holds one post as parsed from JSON and loads its banner texture. NewsListModel
 * wraps the parsed list and can reverse it. To find a texture, the model checks its own field
 * first, then a static dictionary shared by every NewsModel and keyed by img_url, and downloads it
 * only if both miss; the callback receives the texture in each case.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace ZENDAVO.Addon.News
{
    [Serializable]
    public class NewCreateRequest
    {
        public int id; // only used if edit
        public string title;
        public string short_body;
        public int action_id;
        public string action_data;
        public string end_date;
        public string image_url;

        /// <summary>
        /// Writes all seven fields, including id, which stays 0 when a new post is created but is
        /// still sent to the server.
        /// </summary>
        public void AddFields(ref WWWForm wf)
        {
            wf.AddField("id", id);
            wf.AddField("title", title);
            wf.AddField("short_body", short_body);
            wf.AddField("action_id", action_id);
            wf.AddField("action_data", action_data);
            wf.AddField("end_date", end_date);
            wf.AddField("image_url", image_url);
        }
    }

    [Serializable]
    public class NewsModel
    {
        public int id;
        public string title;
        public string short_body;
        public int action_id;
        public string action_data;
        public string end_date;
        public string img_url;
        private Texture2D cachedTexture;
        private static Dictionary<string, Texture2D> cachedTextures;

        /// <summary>
        /// A value beginning with "http" is used as a full URL; anything else is taken as a file
        /// name under img/news/ in the PHP folder, so "banner.png" becomes that folder plus
        /// "img/news/banner.png".
        /// </summary>
        public string GetImageUrl()
        {
            if (img_url.StartsWith("http")) return img_url;
            return bl_LoginProDataBase.Instance.GetPhpFolder + "img/news/" + img_url;
        }

        /// <summary>
        /// With no img_url, or after a failed download, the callback still fires with whatever
        /// texture the model already holds, which may be null. The cache flag only decides whether
        /// a download is shared through the static dictionary; the model's own field is always
        /// filled.
        /// </summary>
        public void GetTexture(MonoBehaviour reference, bool cache, Action<Texture2D> onFetched)
        {
            if(string.IsNullOrEmpty(img_url))
            {
                onFetched?.Invoke(cachedTexture);
                return;
            }

            if(cachedTexture != null)
            {
                onFetched?.Invoke(cachedTexture);
                return;
            }

            if(cachedTextures != null && cachedTextures.ContainsKey(img_url))
            {
                this.cachedTexture = cachedTextures[img_url];
                onFetched?.Invoke(cachedTexture);
                return;
            }

            reference.StartCoroutine(Handle());
            IEnumerator<object> Handle()
            {
                using UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(GetImageUrl());
                yield return uwr.SendWebRequest();
                if (bl_UtilityHelper.IsNetworkError(uwr))
                {
                    Debug.LogError(uwr.error);
                    onFetched?.Invoke(cachedTexture);
                }
                else
                {
                    cachedTexture = DownloadHandlerTexture.GetContent(uwr);
                    if (cache)
                    {
                        cachedTextures ??= new Dictionary<string, Texture2D>();
                        // Two fetches of one url in flight at once both reach here; the last one stays.
                        cachedTextures[img_url] = cachedTexture;
                    }
                    onFetched?.Invoke(cachedTexture);
                }
            }
        }
    }

    [Serializable]
    public class NewsListModel
    {
        public List<NewsModel> list;

        public int Count => list.Count;

        /// <summary>
        /// Ascending keeps the server order; otherwise the list is reversed, so A, B, C becomes C,
        /// B, A.
        /// </summary>
        public void Sort(bool asc)
        {
            if (asc) return;

            var array = list.ToArray();
            Array.Reverse(array);
            list = new List<NewsModel>(array);
        }
    }
}
