using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle pass: its price (settings, the asset Resources/BattlePassData) and the season the server
/// gave, with its levels, while the game runs.
/// </summary>
public class BattlePassData : ScriptableObject
{
    public int PassCost = 1000;
    [ZENDAVOEditor.ZENDAVOCoinID]
    public int PassCoinType = 0;

    /// <summary>The season as the server gave it.</summary>
    [NonSerialized] public PassData SeasonData;
    /// <summary>The season's rewards, one a level, in level order.</summary>
    [NonSerialized] public List<BPItemInfo> BPLevels = new List<BPItemInfo>();
    /// <summary>The shop items the rewards show (their previews).</summary>
    [NonSerialized] public List<bl_ShopItemData> Items = new List<bl_ShopItemData>();

    public static BattlePassData Instance => Resources.Load<BattlePassData>("BattlePassData");

    public static int GetSeason()
    {
        return Instance.SeasonData != null ? Instance.SeasonData.Season : 0;
    }

    /// <summary>Whether the signed-in user bought the premium pass of this season.</summary>
    public bool HasPass()
    {
        var metaData = bl_DataBase.GetLocalUserMetaData();
        return metaData != null && metaData.rawData != null && metaData.rawData.SeasonData.Pass == 1;
    }

    /// <summary>The pass XP (and the all-time score) grows by the score the signed-in player made in each match, saved with the account.</summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void ListenForMatchEnd()
    {
        bl_EventHandler.onRoundEnd -= OnMatchEnd;
        bl_EventHandler.onRoundEnd += OnMatchEnd;
    }

    private static void OnMatchEnd()
    {
        if (!ZENDAVO.Addons.Competitive.bl_RankedGamemodeController.RoundEndEndsMatch) return;
        var metaData = bl_DataBase.GetLocalUserMetaData();
        if (metaData == null || !Photon.Pun.PhotonNetwork.InRoom) return;
        int score = Photon.Pun.PhotonNetwork.LocalPlayer.CustomProperties[bl_Extensions.PlayerScoreKey] is int matchScore ? matchScore : 0;
        metaData.rawData.SeasonData.PassXP += score;
        // The same score adds to the account's all-time score (the level system's XP), saved with it in one go.
        metaData.rawData.Score += score;
        bl_DataBase.Instance.SaveUserMetaData(null);
    }

    /// <summary>Takes the shop's catalogue for the rewards' previews.</summary>
    public void FetchItems()
    {
        var shop = bl_ShopData.Instance;
        Items = shop != null ? new List<bl_ShopItemData>(shop.ShopItems) : new List<bl_ShopItemData>();
    }

    /// <summary>The score the last level needs.</summary>
    public int GetMaxLevelScore()
    {
        int max = 0;
        foreach (var level in BPLevels) max = Mathf.Max(max, level.ScoreNeeded);
        return max;
    }

    /// <summary>The highest level the user's pass XP reaches; one with LevelID 0 when none is reached.</summary>
    public BPItemInfo GetBPLevel()
    {
        var metaData = bl_DataBase.GetLocalUserMetaData();
        int xp = metaData != null && metaData.rawData != null ? metaData.rawData.SeasonData.PassXP : 0;
        BPItemInfo reached = new BPItemInfo();
        foreach (var level in BPLevels)
        {
            if (level.IsReached(xp) && level.LevelID > reached.LevelID) reached = level;
        }
        return reached;
    }
}
