/*
 * A recursive-descent parser turns JSON text into a JSONNode tree. Parse starts ParseValue on a
 * shared index passed by ref. ParseValue looks at the first character and builds an object or
 * array, a string, or a bare token, calling itself again for nested values. ParseString decodes
 * escapes. Each helper moves the index past what it read, so the caller's index always points at
 * the next unread character.
 */
using System;
using System.Globalization;
using System.Text;

namespace ZALRAZO.Core.Utils.JSON
{
    public static class JSON
    {
        /// <summary>
        /// Thrown by readers of a file written in a newer (or unknown) version of their format.
        /// </summary>
        public class VersionException : Exception
        {
            public VersionException(int expectedVersion, int foundVersion)
                : base(string.Format("JSON version {0} is not supported (expected {1} or lower)", foundVersion, expectedVersion)) { }
        }

        /// <summary>
        /// Reads one JSON text into a node tree. Null or blank text gives null; malformed text throws FormatException.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON)) return null;
            int i = 0;
            JSONNode node = ParseValue(aJSON, ref i);
            SkipSpace(aJSON, ref i);
            // After the value, only whitespace may remain, so "1 2" throws here at the position of
            // '2'.
            if (i < aJSON.Length) throw Error(aJSON, i, "unexpected text after the value");
            return node;
        }

        private static FormatException Error(string s, int i, string what)
        {
            // The position is clamped to the text length, so an error past the end reports the
            // length.
            return new FormatException(string.Format("JSON Parse: {0} at {1}", what, Math.Min(i, s.Length)));
        }

        private static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        private static JSONNode ParseValue(string s, ref int i)
        {
            SkipSpace(s, ref i);
            if (i >= s.Length) throw Error(s, i, "value expected");
            char c = s[i];
            if (c == '{')
            {
                var obj = new JSONClass();
                i++;
                SkipSpace(s, ref i);
                // An empty object is handled before the loop because the loop needs a key first,
                // so "{,}" fails with "key expected".
                if (i < s.Length && s[i] == '}') { i++; return obj; }
                while (true)
                {
                    SkipSpace(s, ref i);
                    if (i >= s.Length || s[i] != '"') throw Error(s, i, "key expected");
                    string key = ParseString(s, ref i);
                    SkipSpace(s, ref i);
                    if (i >= s.Length || s[i] != ':') throw Error(s, i, "':' expected");
                    i++;
                    obj.Add(key, ParseValue(s, ref i));
                    SkipSpace(s, ref i);
                    // A trailing comma such as {"a":1,} goes round the loop again and fails at the
                    // '}' with "key expected".
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == '}') { i++; return obj; }
                    throw Error(s, i, "',' or '}' expected");
                }
            }
            if (c == '[')
            {
                var arr = new JSONArray();
                i++;
                SkipSpace(s, ref i);
                // Mirrors the empty-object case: "[]" returns at once, and "[1,]" fails inside
                // ParseValue at ']'.
                if (i < s.Length && s[i] == ']') { i++; return arr; }
                while (true)
                {
                    arr.Add(ParseValue(s, ref i));
                    SkipSpace(s, ref i);
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == ']') { i++; return arr; }
                    throw Error(s, i, "',' or ']' expected");
                }
            }
            if (c == '"') return new JSONData(ParseString(s, ref i));
            // A bare token is the run of letters, digits, '-', '+' and '.'. A stray character such
            // as '}' gives an empty token, which fails every test below and throws "invalid value
            // ''".
            int start = i;
            while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == '.')) i++;
            string token = s.Substring(start, i - start);
            if (token == "true" || token == "false") return new JSONData(token, JSONBinaryTag.BoolValue);
            if (token == "null") return new JSONData(token, 0);
            long l;
            if (long.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
                return new JSONData(token, l >= int.MinValue && l <= int.MaxValue ? JSONBinaryTag.IntValue : JSONBinaryTag.LongValue);
            double d;
            // Tokens that are not integers, such as "1.5e3", are tried as doubles.
            if (token.Length > 0 && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return new JSONData(token, JSONBinaryTag.DoubleValue);
            throw Error(s, start, "invalid value '" + token + "'");
        }

        private static string ParseString(string s, ref int i)
        {
            var sb = new StringBuilder();
            // Skips the opening quote, which the caller has already checked.
            i++;
            while (i < s.Length)
            {
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                // A backslash at the very end leaves the loop and reports an unterminated string.
                if (i >= s.Length) break;
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (i + 4 > s.Length) throw Error(s, i, "bad \\u escape");
                        sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        i += 4;
                        break;
                    // Any other escaped character, such as \" or \\, is added as itself.
                    default: sb.Append(e); break;
                }
            }
            throw Error(s, i, "unterminated string");
        }
    }
}
