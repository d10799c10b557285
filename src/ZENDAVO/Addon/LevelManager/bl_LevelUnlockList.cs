/*
 * Fills a UI list with one row per unlock each time it is enabled. Each row gets the full unlock
 * list entry and a level number derived from the local player's all-time score.
 */
using System.Collections.Generic;
using UnityEngine;
using ZENDAVO.Internal;

namespace ZENDAVO.Addon.LevelManager
{
    public class bl_LevelUnlockList : MonoBehaviour
    {
        public UIListHandler listHandler;
        public int fetchCount = 10;

        private void OnEnable()
        {
            listHandler.Initialize();
            InstanceList();
        }

        private void InstanceList(bool force = false)
        {
            // force clears the existing rows before rebuilding.
            if (force)
                listHandler.Clear();

            // Nothing is built while listHandler reports IsInitialize as true.
            if (listHandler.IsInitialize)
                return;

            List<UnlockInfo> unlocks = bl_LevelManager.Instance.GetFullUnlockList(true);
            // Every row receives the level ID for the all-time score plus one.
            int currentLevel = bl_LevelManager.Instance.GetLevelID(bl_ZENDAVO.LocalPlayer.Stats.GetAllTimeScore()) + 1;
            for (int i = 0; i < unlocks.Count; i++)
            {
                var render = listHandler.InstatiateAndGet<bl_LevelUnlockRender>();
                render.SetUp(unlocks[i], currentLevel);
            }
        }
    }
}
