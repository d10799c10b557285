using System;
using UnityEngine;

namespace ZENDAVO.Addon.LevelManager
{
    /// <summary>
    /// An item the player unlocks on reaching a level (UnlockLevel is the level's number).
    /// </summary>
    [Serializable]
    public class UnlockInfo
    {
        public string Name;
        public int UnlockLevel;
        public Sprite Preview;
    }
}
