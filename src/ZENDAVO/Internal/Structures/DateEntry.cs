using System;

namespace ZENDAVO.Internal.Structures
{
    /// <summary>
    /// A named moment kept with the account's metadata, as UTC ticks.
    /// </summary>
    [Serializable]
    public class DateEntry
    {
        public string Key;
        public long Ticks;

        public DateTime GetDate()
        {
            return new DateTime(Ticks, DateTimeKind.Utc);
        }
    }
}
