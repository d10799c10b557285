using System;

/// <summary>
/// Free-form data the game keeps with the account; saved to the server with
/// bl_DataBase.SaveUserMetaData and given back by the next sign-in.
/// </summary>
[Serializable]
public class bl_UserMetaData
{
    public RawData rawData = new RawData();

    /// <summary>
    /// The stored values; each game feature adds the fields it keeps.
    /// </summary>
    [Serializable]
    public class RawData
    {
        /// <summary>The player's all-time score, the XP of the level system.</summary>
        public int Score;
    }
}
