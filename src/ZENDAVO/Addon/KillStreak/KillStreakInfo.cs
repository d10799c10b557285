using ZENDAVOEditor;
using System;
using UnityEngine;

namespace ZENDAVO.Addon.KillStreak
{
    /// <summary>
    /// Settings for one streak step as edited in the inspector. killID and info are hidden there.
    /// </summary>
    [Serializable]
    public class KillStreakInfo
    {
        public string KillName = "Kill 0";
        public int ExtraScore = 0;//how many score the player gets by doing this kill
        [BelranixToogle(0f)]
        public bool Skip = false;
        [Header("References")]
        [SpritePreview]
        public Sprite KillIcon;
        public AudioClip KillClip;
        [HideInInspector] public int killID;
        [HideInInspector] public KillInfo info;
    }


    //Use thie for show a notifier when a sprree or special kill happen.
    [Serializable]
    public class SpecialKillNotifier
    {
        /// <summary>
        /// Pairs a lookup key with the kill settings shown for it.
        /// </summary>
        public string key;
        public KillStreakInfo info;
    }
}
