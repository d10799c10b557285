/*
 * Builds the JSON object for a Discord Rich Presence activity by hand from the public fields,
 * writing only the members that carry a value. A shared `first` flag decides whether a comma goes
 * before each member, so members can be skipped in any combination without leaving stray commas.
 * Every string value passes through Escape before it is quoted.
 */
using System;

namespace LansaFen.Discord
{
    /// <summary>
    /// Strongly-typed structure representing a Discord Rich Presence payload.
    /// Serializes directly to compliant JSON conforming to Discord IPC schema.
    /// </summary>
    public class DiscordActivity
    {
        public string Details;
        public string State;
        public long StartTimestamp;
        public string LargeImageKey;
        public string LargeImageText;
        public string SmallImageKey;
        public string SmallImageText;
        public string PartyId;
        public int PartyCurrent;
        public int PartyMax;

        /// <summary>
        /// With only Details = "Lobby" and StartTimestamp = 100 set, the result is
        /// {"details":"Lobby","timestamps":{"start":100}}, and an instance with nothing set yields
        /// {}.
        /// </summary>
        public string ToJson()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("{");
            bool first = true;

            void AppendField(string key, string val)
            {
                if (string.IsNullOrEmpty(val)) return;
                if (!first) sb.Append(",");
                sb.Append($"\"{key}\":\"{Escape(val)}\"");
                first = false;
            }

            AppendField("details", Details);
            AppendField("state", State);

            if (StartTimestamp > 0)
            {
                if (!first) sb.Append(",");
                sb.Append($"\"timestamps\":{{\"start\":{StartTimestamp}}}");
                first = false;
            }

            // The assets object is written only when an image key is set, so LargeImageText or
            // SmallImageText on their own produce no assets at all.
            if (!string.IsNullOrEmpty(LargeImageKey) || !string.IsNullOrEmpty(SmallImageKey))
            {
                if (!first) sb.Append(",");
                sb.Append("\"assets\":{");
                bool firstAsset = true;
                void AppendAsset(string k, string v)
                {
                    if (string.IsNullOrEmpty(v)) return;
                    if (!firstAsset) sb.Append(",");
                    sb.Append($"\"{k}\":\"{Escape(v)}\"");
                    firstAsset = false;
                }
                AppendAsset("large_image", LargeImageKey);
                AppendAsset("large_text", LargeImageText);
                AppendAsset("small_image", SmallImageKey);
                AppendAsset("small_text", SmallImageText);
                sb.Append("}");
                first = false;
            }

            // Both counts must be positive for a party to be sent, e.g. PartyCurrent 2 and
            // PartyMax 4 give "size":[2,4]; without a PartyId a fixed room id is used.
            if (PartyMax > 0 && PartyCurrent > 0)
            {
                if (!first) sb.Append(",");
                string idToSend = !string.IsNullOrEmpty(PartyId) ? Escape(PartyId) : "LansaFen_Room";
                sb.Append($"\"party\":{{\"id\":\"{idToSend}\",\"size\":[{PartyCurrent},{PartyMax}]}}");
                first = false;
            }

            sb.Append("}");
            return sb.ToString();
        }

        private static string Escape(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            // Backslashes are doubled first so the backslashes added by the later replacements are
            // not doubled again.
            return s.Replace("\\", "\\\\")
                    .Replace("\"", "\\\"")
                    .Replace("\n", "\\n")
                    .Replace("\r", "\\r")
                    .Replace("\t", "\\t");
        }
    }
}
