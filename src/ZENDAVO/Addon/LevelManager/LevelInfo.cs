using System;
using UnityEngine;

namespace ZENDAVO.Addon.LevelManager
{
    /// <summary>
    /// One player level of bl_LevelManager: reached once the all-time score is at least ScoreNeeded.
    /// LevelID is the level's number as shown to the player (the first level is 1).
    /// </summary>
    [Serializable]
    public class LevelInfo
    {
        public string Name;
        public int LevelID;
        public int ScoreNeeded;
        public Sprite Icon;

        public Sprite GetIcon()
        {
            return Icon;
        }

        public bool IsReached(int score)
        {
            return score >= ScoreNeeded;
        }

        /// <summary>
        /// True for the highest level the score reaches.
        /// </summary>
        public bool IsCurrentLevel(int score)
        {
            var manager = bl_LevelManager.Instance;
            int index = manager.Levels.IndexOf(this);
            return index >= 0 && index == manager.GetLevelID(score);
        }
    }
}
