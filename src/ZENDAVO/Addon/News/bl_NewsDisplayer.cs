/*
 * Player-facing news carousel. It fetches posts once, orders them, then shows them one after
 * another, each for the configured showTime, keeping the pagination markers in step. Each change
 * runs Select, then TransitionTo, then the transition's callback, which renders the post and
 * starts a fresh timer; when the timer ends it calls SelectNext again. CurrentNewID starts at -1,
 * so the first SelectNext shows index 0.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ZENDAVO.Addon.News
{
    public class bl_NewsDisplayer : MonoBehaviour
    {
        [SerializeField] private bl_NewsRender newsRender = null;
        [SerializeField] private bl_NewsTransitionBase transition = null;
        [SerializeField] private bl_NewsPagination pagination = null;

        private NewsListModel newsList;
        public int CurrentNewID { get; set; } = -1;


        Coroutine activerCorutine;

        /// <summary>
        /// When posts are already loaded, re-enabling moves on to the next post instead of fetching
        /// again.
        /// </summary>
        private void OnEnable()
        {
            if (newsList == null)
            {
                FetchNews();
            }
            else
            {
                SelectNext();
                newsRender?.SetShowProgress(0);
            }
        }

        public void FetchNews()
        {
            bl_GameNews.FetchNews(this, bl_GameNewsSettings.Instance.maxNews, (r) => 
            {
                if (r.HTTPCode == 200)
                {
                    try
                    {
                        newsList = r.FromJson<NewsListModel>(ULoginResult.JsonConversion.AddRoot, "list");
                        if (newsList != null) 
                        {
                            newsList.Sort(bl_GameNewsSettings.Instance.orderAsc);
                        }
                        pagination?.Setup(newsList);
                        SelectNext();
                    }
                    catch
                    {
                        Debug.LogWarning("Unexpected response: " + r.RawText);
                    }
                }
                else if (r.HTTPCode == 204)
                {
                    newsRender.SetActive(false);
                }
            });
        }

        /// <summary>
        /// Any running timer is stopped first so only one counts down. e grows by
        /// deltaTime/showTime each frame, so it reaches 1 after about showTime seconds; with
        /// showTime 5 at 60 frames per second, that is about 300 frames.
        /// </summary>
        public void ActiveTimer()
        {
            if (activerCorutine != null) StopCoroutine(activerCorutine);

            activerCorutine = StartCoroutine(Timer());
            IEnumerator Timer()
            {
                float e = 0;
                while (e < 1)
                {
                    e += Time.deltaTime / bl_GameNewsSettings.Instance.showTime;
                    newsRender?.SetShowProgress(e);
                    yield return null;
                }
                SelectNext();
            }
        }

        public void TransitionTo(int newId)
        {
            if (newsList == null || newsList.list == null) return;

            var next = newsList.list[newId];
            transition.DoTransition(() =>
            {
                newsRender?.SetShowProgress(0);
                newsRender?.Render(next);
                ActiveTimer();
            });
        }

        public void SelectNext()
        {
            if (newsList == null || newsList.list == null) return;

            // Wraps around: with 3 posts and current 2, the next is (2 + 1) % 3 = 0.
            int next = (CurrentNewID + 1) % newsList.Count;
            Select(next);
        }

        public void Select(int newId)
        {
            // Selecting the post already shown does nothing, so clicking its own page does not
            // restart it.
            if (CurrentNewID == newId) return;

            CurrentNewID = newId;
            TransitionTo(CurrentNewID);
            pagination?.Select(CurrentNewID);
        }
    }
}
