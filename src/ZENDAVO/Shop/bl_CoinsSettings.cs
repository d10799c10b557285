using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The coins of the game, by coin ID (the index in Coins, as the account keeps its balances).
/// The asset is Resources/CoinsSettings.
/// </summary>
public class bl_CoinsSettings : ScriptableObject
{
    public List<bl_CoinData> Coins = new List<bl_CoinData>();

    public static bl_CoinsSettings Instance => Resources.Load<bl_CoinsSettings>("CoinsSettings");
}
