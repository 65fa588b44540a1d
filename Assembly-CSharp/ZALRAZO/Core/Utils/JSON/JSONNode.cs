/*
 * Defines the base node of a JSON tree, whose default members act as an empty leaf that reads as
 * an empty string, has no children and ignores writes, so derived node types override only what
 * they hold. Typed accessors sit on one string value: getters parse it with the invariant culture
 * and fall back to zero or a caller default, and setters format the number and pass it with a type
 * tag to SetData. Text output runs from ToString through the virtual Write, with WriteString
 * escaping strings and NewLine adding pretty-print breaks when a format is given. Implicit
 * conversions and the equality operators let nodes be assigned and compared as plain strings.
 */
using System;

namespace ZALRAZO.Core.Utils.JSON
{
    #region Enums

    /// <summary>
    /// Values are explicit and start at 1, so the default value 0 names no tag.
    /// </summary>
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7,
        UIntValue = 8,
        LongValue = 9,
        ShortValue = 10,
        ByteValue = 11,
        SByteValue = 12,
        UShortValue = 13,
        DecimalValue = 14,
        ULongValue = 15
    }

    #endregion Enums

    #region Events definitions

    public delegate void JSONEvent(JSONNode node);
    /// <summary>
    /// Takes nothing and returns the node to use.
    /// </summary>
    public delegate JSONNode EmptyJSONEvent();

    #endregion Events definitions
}

namespace ZALRAZO.Core.Utils.JSON
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Base of the node tree; a missing key reads as a JSONLazyCreator that equals null and "" and is attached on first write.
    /// </summary>
    public class JSONNode : IEnumerable
    {
        /// <summary>
        /// The invariant culture writes numbers with '.' as the decimal separator whatever the
        /// machine's locale, so text written on one machine parses the same on another.
        /// </summary>
        internal static readonly CultureInfo CI = CultureInfo.InvariantCulture;

        /// <summary>
        /// The base indexers return null and drop writes; derived node types that hold children
        /// override them.
        /// </summary>
        public virtual JSONNode this[int aIndex] { get { return null; } set { } }
        public virtual JSONNode this[string aKey] { get { return null; } set { } }
        public virtual string value { get { return string.Empty; } set { } }
        public virtual int count { get { return 0; } }
        /// <summary>
        /// An empty iterator, so GetEnumerator and a foreach over a leaf yield nothing.
        /// </summary>
        public virtual IEnumerable<JSONNode> childs { get { yield break; } }

        public virtual void Add(string aKey, JSONNode aItem) { }
        public void Add(JSONNode aItem) { Add(null, aItem); }
        public virtual JSONNode Remove(string aKey) { return null; }
        public virtual JSONNode Remove(int aIndex) { return null; }
        /// <summary>
        /// Unlike the other Remove forms, the base returns the node it was given rather than null.
        /// </summary>
        public virtual JSONNode Remove(JSONNode aNode) { return aNode; }
        public virtual bool HasChild(string aKey) { return false; }
        public virtual string Key(JSONNode aChild) { return null; }
        public IEnumerator GetEnumerator() { foreach (var c in childs) yield return c; }

        /// <summary>Writes a plain value; only JSONData and JSONLazyCreator hold one.</summary>
        protected internal virtual void SetData(string aText, JSONBinaryTag aTag) { value = aText; }

        public virtual JSONArray AsArray { get { return this as JSONArray; } }
        public virtual JSONClass AsObject { get { return this as JSONClass; } }
        public string AsString { get { return value; } set { SetData(value, JSONBinaryTag.Value); } }
        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any letter case; any other text, including
        /// "1", reads as false.
        /// </summary>
        public bool AsBool { get { bool v; return bool.TryParse(value, out v) ? v : false; } set { SetData(value ? "true" : "false", JSONBinaryTag.BoolValue); } }
        public int AsInt { get { return GetInt(0); } set { SetData(value.ToString(CI), JSONBinaryTag.IntValue); } }
        public long AsLong { get { return GetLong(0); } set { SetData(value.ToString(CI), JSONBinaryTag.LongValue); } }
        /// <summary>
        /// The "R" round-trip format writes enough digits that AsFloat reads back the same float.
        /// </summary>
        public float AsFloat { get { return GetFloat(0f); } set { SetData(value.ToString("R", CI), JSONBinaryTag.FloatValue); } }
        public double AsDouble { get { double v; return double.TryParse(value, NumberStyles.Float, CI, out v) ? v : 0d; } set { SetData(value.ToString("R", CI), JSONBinaryTag.DoubleValue); } }
        public decimal AsDecimal { get { decimal v; return decimal.TryParse(value, NumberStyles.Float, CI, out v) ? v : 0m; } set { SetData(value.ToString(CI), JSONBinaryTag.DecimalValue); } }
        /// <summary>
        /// Only the first character is read back, so "abc" gives 'a' and an empty value gives '\0'.
        /// </summary>
        public char AsChar { get { string s = value; return string.IsNullOrEmpty(s) ? '\0' : s[0]; } set { SetData(value.ToString(), JSONBinaryTag.Value); } }
        /// <summary>
        /// The Integer style allows a sign and surrounding whitespace but no decimal point, so
        /// "3.0", or "300", which is out of byte range, reads as 0.
        /// </summary>
        public byte AsByte { get { byte v; return byte.TryParse(value, NumberStyles.Integer, CI, out v) ? v : (byte)0; } set { SetData(value.ToString(CI), JSONBinaryTag.ByteValue); } }
        public sbyte AsSByte { get { sbyte v; return sbyte.TryParse(value, NumberStyles.Integer, CI, out v) ? v : (sbyte)0; } set { SetData(value.ToString(CI), JSONBinaryTag.SByteValue); } }
        public short AsShort { get { short v; return short.TryParse(value, NumberStyles.Integer, CI, out v) ? v : (short)0; } set { SetData(value.ToString(CI), JSONBinaryTag.ShortValue); } }
        public ushort AsUShort { get { ushort v; return ushort.TryParse(value, NumberStyles.Integer, CI, out v) ? v : (ushort)0; } set { SetData(value.ToString(CI), JSONBinaryTag.UShortValue); } }
        public uint AsUint { get { uint v; return uint.TryParse(value, NumberStyles.Integer, CI, out v) ? v : 0u; } set { SetData(value.ToString(CI), JSONBinaryTag.UIntValue); } }
        public ulong AsULong { get { ulong v; return ulong.TryParse(value, NumberStyles.Integer, CI, out v) ? v : 0ul; } set { SetData(value.ToString(CI), JSONBinaryTag.ULongValue); } }

        /// <summary>The Get forms return the default when the value is missing or does not parse.</summary>
        public int GetInt(int aDefault = 0) { int v; return int.TryParse(value, NumberStyles.Integer, CI, out v) ? v : aDefault; }
        public long GetLong(long aDefault = 0) { long v; return long.TryParse(value, NumberStyles.Integer, CI, out v) ? v : aDefault; }
        /// <summary>
        /// The Float style accepts a decimal point and an exponent, so "1e3" gives 1000; an empty
        /// value fails to parse and returns aDefault.
        /// </summary>
        public float GetFloat(float aDefault = 0f) { float v; return float.TryParse(value, NumberStyles.Float, CI, out v) ? v : aDefault; }
        public bool GetBool(bool aDefault = false) { bool v; return bool.TryParse(value, out v) ? v : aDefault; }

        public static JSONNode Parse(string aJSON) { return JSON.Parse(aJSON); }

        public override string ToString() { return ToString(null); }
        /// <summary>A null format gives the compact form.</summary>
        public string ToString(JSONFormat aFormat)
        {
            var sb = new StringBuilder();
            // A null format starts at depth 0; otherwise writing starts at the format's current
            // indentLevel.
            int level = aFormat == null ? 0 : aFormat.indentLevel;
            Write(sb, aFormat, level);
            // Write moves indentLevel through NewLine, so it is put back to the starting level,
            // letting the same format object serve a later ToString call.
            if (aFormat != null) aFormat.indentLevel = level;
            return sb.ToString();
        }
        /// <summary>
        /// The base writes nothing, so a plain JSONNode renders as an empty string.
        /// </summary>
        internal virtual void Write(StringBuilder aSB, JSONFormat aFormat, int aLevel) { }

        internal static void WriteString(StringBuilder aSB, string aText, JSONFormat aFormat)
        {
            // Without a format, or with escaping off, characters above 127 are written unchanged.
            bool unicode = aFormat != null && aFormat.escapeUnicodeCharacters;
            aSB.Append('"');
            // A null text is written as "" rather than as the literal null.
            foreach (char c in aText ?? string.Empty)
            {
                switch (c)
                {
                    case '"': aSB.Append("\\\""); break;
                    case '\\': aSB.Append("\\\\"); break;
                    case '\n': aSB.Append("\\n"); break;
                    case '\r': aSB.Append("\\r"); break;
                    case '\t': aSB.Append("\\t"); break;
                    case '\b': aSB.Append("\\b"); break;
                    case '\f': aSB.Append("\\f"); break;
                    default:
                        if (c < ' ' || (unicode && c > 127)) aSB.Append("\\u").Append(((int)c).ToString("x4"));
                        else aSB.Append(c);
                        break;
                }
            }
            aSB.Append('"');
        }
        /// <summary>Opens a new line at the given depth of a pretty print.</summary>
        internal static void NewLine(StringBuilder aSB, JSONFormat aFormat, int aLevel)
        {
            // Compact output gets no line breaks or indentation.
            if (aFormat == null) return;
            aFormat.indentLevel = aLevel;
            aSB.Append(aFormat.newline).Append(aFormat.indentString);
        }

        public static implicit operator JSONNode(string s) { return new JSONData(s); }
        /// <summary>
        /// A null node converts to a null string, not to "".
        /// </summary>
        public static implicit operator string(JSONNode d) { return (d == null) ? null : d.value; }

        /// <summary>
        /// A missing key (JSONLazyCreator) equals null; a string compares with the value text, so a missing key also equals "".
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool aNull = a is null || a is JSONLazyCreator;
            // A null node never equals a string; any other node compares its value text, so a
            // JSONData holding "5" equals "5".
            if (b is string s) return !(a is null) && a.value == s;
            // A string on the left comes in converted to a JSONData.
            if (a is JSONData && b is JSONData d) return a.value == d.value;
            // Otherwise equality holds only when both sides are missing, each being null or a
            // JSONLazyCreator; two distinct array or object nodes are unequal even with the same
            // contents.
            return aNull && (b is null || b is JSONLazyCreator);
        }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }
    }
}
