using System;
using System.Collections.Generic;
using ZENDAVO.Internal.Structures;

/// <summary>
/// Free-form data the game keeps with the account; saved to the server with
/// bl_DataBase.SaveUserMetaData and given back by the next sign-in.
/// </summary>
[Serializable]
public class bl_UserMetaData
{
    public RawData rawData = new RawData();
    /// <summary>Named dates (e.g. the end of a ranked-queue ban), one per key.</summary>
    public List<DateEntry> dateEntries = new List<DateEntry>();

    /// <summary>Stores the date under the key, replacing an earlier one.</summary>
    public void AddDateEntry(string key, long ticks)
    {
        dateEntries.RemoveAll(x => x.Key == key);
        dateEntries.Add(new DateEntry { Key = key, Ticks = ticks });
    }

    public bool TryGetDateEntry(string key, out DateEntry entry)
    {
        entry = dateEntries.Find(x => x.Key == key);
        return entry != null;
    }

    /// <summary>
    /// The stored values; each game feature adds the fields it keeps.
    /// </summary>
    [Serializable]
    public class RawData
    {
        // Competitive ranked: wins, losses, points (MMR), placement done, last matches "W|+25|dd/MM/yy HH:mm|Mode".
        public int CompWins;
        public int CompLosses;
        public int CompPoints;
        public bool CompPlaced;
        public List<string> CompHistory = new List<string>();
        /// <summary>The last ranked season this account was soft-reset for (0: none yet).</summary>
        public int CompSeason;
        /// <summary>The player's all-time score, the XP of the level system.</summary>
        public int Score;
        public SeasonInfo SeasonData = new SeasonInfo();
    }
}
