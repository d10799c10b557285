using System;
using System.Collections.Generic;
using UnityEngine;
using ZENDAVO.Addon.LevelManager;
using ZENDAVO.Internal;

namespace ZENDAVO.Addon.GameResumePro
{
    /// <summary>
    /// The unlocks part of the end-of-match summary; each card (bl_GMUnlockItem) shows one UnlockItemInfo.
    /// When the summary shows, levelBox shows the level the player's score reaches and a card per unlock of the
    /// level manager is built, unlocked up to that level.
    /// </summary>
    public class bl_GameResumeProUnlocks : MonoBehaviour
    {
        public bl_GRLevelBox levelBox;
        public UIListHandler listHandler;

        /// <summary>
        /// An item the player unlocks at Level; Unlocked once the player has reached it.
        /// </summary>
        [Serializable]
        public class UnlockItemInfo
        {
            public Sprite Preview;
            public int Level;
            public bool Unlocked;
        }

        private void OnEnable()
        {
            bl_LevelManager manager = bl_LevelManager.Instance;
            LevelInfo level = manager.Levels[manager.GetLevelID(bl_ZENDAVO.LocalPlayer.Stats.GetAllTimeScore())];
            if (levelBox != null) levelBox.Set(level);

            listHandler.Clear();
            List<UnlockInfo> unlocks = manager.GetFullUnlockList(true);
            for (int i = 0; i < unlocks.Count; i++)
            {
                var card = listHandler.InstatiateAndGet<bl_GMUnlockItem>();
                card.Set(new UnlockItemInfo { Preview = unlocks[i].Preview, Level = unlocks[i].UnlockLevel, Unlocked = unlocks[i].UnlockLevel <= level.LevelID });
            }
        }
    }
}
