// Stand-in for Photon PUN 2: the game server's SQL-lobby matchmaking filter, e.g.
// "isComp = 1 AND roomMMR >= 900 AND roomMMR <= 1100", over a room's lobby-listed properties. Operators: = == <> != < <= > >=,
// AND, OR, NOT, parentheses; operands: numbers, 'strings' and property names (or C0..C9 for the n-th listed one).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Photon.Realtime;

namespace StandIn
{
    internal static class SqlLobbyFilter
    {
        /// <summary>Whether the room matches; a malformed filter throws FormatException.</summary>
        public static bool Matches(string filter, Room room)
        {
            var p = new Parser(Tokenize(filter), name => Lookup(room, name));
            bool? result = p.Or();
            if (p.pos != p.tokens.Count) throw new FormatException("SQL filter: unexpected '" + p.tokens[p.pos] + "' in: " + filter);
            return result == true;
        }

        static object Lookup(Room room, string name)
        {
            var listed = room.PropertiesListedInLobby;
            string key = listed.FirstOrDefault(k => k == name) ?? listed.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
            if (key == null && name.Length == 2 && (name[0] == 'C' || name[0] == 'c') && char.IsDigit(name[1]) && name[1] - '0' < listed.Length) key = listed[name[1] - '0'];
            return key == null ? null : room.CustomProperties[key];
        }

        /// <summary>Photon compares numbers by value whatever their boxed type.</summary>
        public static bool SameValue(object a, object b) { return Compare(a, b) == 0; }

        static int? Compare(object a, object b)
        {
            if (a == null || b == null) return null;
            double x, y;
            if (Number(a, out x) && Number(b, out y)) return x.CompareTo(y);
            if (a is string sa && b is string sb) return string.CompareOrdinal(sa, sb);
            return a.Equals(b) ? 0 : (int?)null;
        }

        static bool Number(object o, out double d)
        {
            if (o is bool b) { d = b ? 1 : 0; return true; }
            if (o is IConvertible && !(o is string) && !(o is char)) { d = Convert.ToDouble(o, CultureInfo.InvariantCulture); return true; }
            d = 0;
            return false;
        }

        static List<string> Tokenize(string s)
        {
            var list = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                int start = i;
                bool negative = c == '-' && i + 1 < s.Length && char.IsDigit(s[i + 1]) && (list.Count == 0 || IsOperator(list[list.Count - 1]));
                if (char.IsDigit(c) || negative)
                {
                    i++;
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                }
                else if (c == '\'')
                {
                    i++;
                    while (i < s.Length && !(s[i] == '\'' && (i + 1 >= s.Length || s[i + 1] != '\''))) i += s[i] == '\'' ? 2 : 1;
                    if (i >= s.Length) throw new FormatException("SQL filter: unclosed string in: " + s);
                    i++;
                }
                else if ("<>!=".IndexOf(c) >= 0)
                {
                    i++;
                    if (i < s.Length && (s[i] == '=' || (c == '<' && s[i] == '>'))) i++;
                }
                else if (c == '(' || c == ')') i++;
                else throw new FormatException("SQL filter: unexpected character '" + c + "' in: " + s);
                list.Add(s.Substring(start, i - start));
            }
            return list;
        }

        static bool IsOperator(string t)
        {
            return t == "(" || "<>!=".IndexOf(t[0]) >= 0 || t.Equals("AND", StringComparison.OrdinalIgnoreCase) || t.Equals("OR", StringComparison.OrdinalIgnoreCase) || t.Equals("NOT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Recursive descent with SQL's three-valued logic: a comparison with a missing property is unknown (null).</summary>
        class Parser
        {
            public readonly List<string> tokens;
            public int pos;
            readonly Func<string, object> lookup;

            public Parser(List<string> tokens, Func<string, object> lookup) { this.tokens = tokens; this.lookup = lookup; }

            string Peek { get { return pos < tokens.Count ? tokens[pos] : null; } }
            bool Accept(string word)
            {
                if (Peek == null || !Peek.Equals(word, StringComparison.OrdinalIgnoreCase)) return false;
                pos++;
                return true;
            }

            public bool? Or()
            {
                bool? left = And();
                while (Accept("OR")) { bool? right = And(); left = left == true || right == true ? true : left == null || right == null ? (bool?)null : false; }
                return left;
            }

            bool? And()
            {
                bool? left = Not();
                while (Accept("AND")) { bool? right = Not(); left = left == false || right == false ? false : left == null || right == null ? (bool?)null : true; }
                return left;
            }

            bool? Not()
            {
                if (Accept("NOT")) { bool? v = Not(); return v == null ? (bool?)null : !v.Value; }
                if (Accept("("))
                {
                    bool? v = Or();
                    if (!Accept(")")) throw new FormatException("SQL filter: missing ')'");
                    return v;
                }
                object left = Operand();
                string op = Peek;
                if (op == null || "<>!=".IndexOf(op[0]) < 0) throw new FormatException("SQL filter: comparison expected after '" + tokens[pos - 1] + "'");
                pos++;
                int? c = Compare(left, Operand());
                if (c == null) return null;
                switch (op)
                {
                    case "=": case "==": return c == 0;
                    case "<>": case "!=": return c != 0;
                    case "<": return c < 0;
                    case "<=": return c <= 0;
                    case ">": return c > 0;
                    case ">=": return c >= 0;
                    default: throw new FormatException("SQL filter: unknown operator '" + op + "'");
                }
            }

            object Operand()
            {
                string t = Peek;
                if (t == null) throw new FormatException("SQL filter: operand expected at the end");
                pos++;
                if (t[0] == '\'') return t.Substring(1, t.Length - 2).Replace("''", "'");
                if (char.IsDigit(t[0]) || t[0] == '-') return double.Parse(t, CultureInfo.InvariantCulture);
                if (char.IsLetter(t[0]) || t[0] == '_') return lookup(t);
                throw new FormatException("SQL filter: unexpected '" + t + "'");
            }
        }
    }
}
