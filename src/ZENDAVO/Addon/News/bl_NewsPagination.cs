/*
 * Page markers for the news carousel: one binding per post, at most one selected at a time. A
 * clicked marker asks the displayer above it to show the post at the same index.
 */
using ZENDAVO.Internal;
using System.Collections.Generic;
using UnityEngine;

namespace ZENDAVO.Addon.News
{
    public class bl_NewsPagination : MonoBehaviour
    {
        public UIListHandler listHandler;

        private List<bl_PageBinding> cacheList;

        public void Setup(NewsListModel list)
        {
            // Each Setup replaces the cached bindings so their indexes match the new list.
            cacheList = new List<bl_PageBinding>();

            listHandler.Clear();
            for (int i = 0; i < list.list.Count; i++)
            {
                var n = listHandler.InstatiateAndGet<bl_PageBinding>();
                n.Unselect();
                cacheList.Add(n);
            }
        }

        public void Select(int id)
        {
            if (cacheList == null || cacheList.Count <= 0) return;
            foreach (var bind  in cacheList)
            {
                bind.Unselect();
            }

            // An out-of-range id leaves every marker unselected.
            if (id >= cacheList.Count) return;
            cacheList[id].Select();
        }

        public void TransitionToPagination(bl_PageBinding binding)
        {
            var main = GetComponentInParent<bl_NewsDisplayer>();
            if (main == null) return;

            // A binding not built by the latest Setup is ignored.
            int index = cacheList.IndexOf(binding);
            if (index < 0) return;

            main.Select(index);
        }
    }
}
