// Stand-in for Photon PUN 2: the game server's SQL-lobby matchmaking filter, as far as the game sends it:
// comparisons of a lobby-listed property with a number (= <= >=) joined by AND, e.g.
// "C0 = 1 AND C1 >= 900 AND C1 <= 1100". As on Photon's server, only the properties named C0 to C9 are
// columns a filter can read.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Photon.Realtime;

namespace StandIn
{
    internal static class SqlLobbyFilter
    {
        /// <summary>Whether the room matches (a property it does not list, or not named C0 to C9, matches nothing); any other filter
        /// throws FormatException.</summary>
        public static bool Matches(string filter, Room room)
        {
            foreach (string term in Regex.Split(filter.Trim(), @"\s+AND\s+", RegexOptions.IgnoreCase))
            {
                var m = Regex.Match(term, @"^(\w+)\s*(=|<=|>=)\s*(-?\d+)$");
                if (!m.Success) throw new FormatException("SQL filter: unexpected '" + term + "' in: " + filter);
                string key = m.Groups[1].Value;
                object value = Regex.IsMatch(key, "^C[0-9]$") && room.PropertiesListedInLobby.Contains(key) ? room.CustomProperties[key] : null;
                if (value == null) return false;
                int c = Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture));
                if (m.Groups[2].Value == "=" ? c != 0 : m.Groups[2].Value == "<=" ? c > 0 : c < 0) return false;
            }
            return true;
        }
    }
}
