/*
 * Holds one battle pass reward level from the season data and answers whether the purchase records
 * hold it by shop type and ID, whether an XP score reaches it, and which icon BattlePassData lists
 * for it.
 */
using ZENDAVO.Shop;
using System;
using UnityEngine;

[System.Serializable]
public class BPItemInfo
{
    public int ID;
    public int LevelID;
    public BPItemType BPItemType;
    public ShopItemType Type;
	[ZENDAVOEditor.ZENDAVOCoinID]
    public int CoinType;
    public string ItemName;
    public int ScoreNeeded;
    public bool Claimed;

    public bool IsClaimed()
    {
        return bl_DataBase.IsItemPurchased((int)Type, ID);
    }

    public bool IsReached(int score)
    {
        // Inclusive: with ScoreNeeded 500, a score of 500 counts as reached.
        return score >= ScoreNeeded;
    }

    public bool IsReached()
    {
        var metaData = bl_DataBase.GetLocalUserMetaData();
        int currentxp = metaData.rawData.SeasonData.PassXP;
        return currentxp >= ScoreNeeded;
    }

    public Sprite GetPreview()
    {
        var entry = BattlePassData.Instance.Items.Find(x => x.ID == ID && x.Type == Type);
        if (entry == null) return null;
        return entry.GetIcon();
    }
}
