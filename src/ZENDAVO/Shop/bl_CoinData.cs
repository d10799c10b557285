using System;
using UnityEngine;

/// <summary>
/// One kind of coin of the game: its name and icon (a sprite under Resources). Its coin ID is its
/// position in the coins settings (bl_CoinsSettings).
/// </summary>
[Serializable]
public class bl_CoinData
{
    public string CoinName;
    /// <summary>Resources path of the icon sprite.</summary>
    public string Icon;

    public Sprite CoinIcon => Resources.Load<Sprite>(Icon);
}
