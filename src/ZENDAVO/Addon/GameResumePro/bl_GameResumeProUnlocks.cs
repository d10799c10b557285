using System;
using UnityEngine;

namespace ZENDAVO.Addon.GameResumePro
{
    /// <summary>
    /// The unlocks part of the end-of-match summary; each card (bl_GMUnlockItem) shows one UnlockItemInfo.
    /// </summary>
    public class bl_GameResumeProUnlocks : MonoBehaviour
    {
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
    }
}
