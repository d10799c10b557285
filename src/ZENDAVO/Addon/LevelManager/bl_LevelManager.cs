using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZENDAVO.Addon.LevelManager
{
    /// <summary>
    /// The player levels, in ascending ScoreNeeded, and the items they unlock. Loaded from
    /// Resources/LevelManager.
    /// </summary>
    [CreateAssetMenu(fileName = "LevelManager", menuName = "ZENDAVO/Level/Level Manager")]
    public class bl_LevelManager : ScriptableObject
    {
        public List<LevelInfo> Levels = new List<LevelInfo>();
        public List<UnlockInfo> Unlocks = new List<UnlockInfo>();

        private static bl_LevelManager _instance;

        public static bl_LevelManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Resources.Load<bl_LevelManager>("LevelManager");
                    if (_instance == null) Debug.LogError("bl_LevelManager not found in Resources/LevelManager.");
                }
                return _instance;
            }
        }

        /// <summary>
        /// The position in Levels (from 0) of the highest level the score reaches; 0 when it reaches none.
        /// </summary>
        public int GetLevelID(int score)
        {
            int id = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Levels[i].IsReached(score)) id = i;
            }
            return id;
        }

        /// <summary>
        /// Every unlockable item; ordered by the level that unlocks it when sortByLevel is true.
        /// </summary>
        public List<UnlockInfo> GetFullUnlockList(bool sortByLevel)
        {
            if (!sortByLevel) return new List<UnlockInfo>(Unlocks);
            return Unlocks.OrderBy(u => u.UnlockLevel).ToList();
        }
    }
}
