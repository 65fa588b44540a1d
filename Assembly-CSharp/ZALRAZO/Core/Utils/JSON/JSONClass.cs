using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZALRAZO.Core.Utils.JSON
{
    /// <summary>
    /// Object node; keys keep their insertion order, and an int index reads the n-th value.
    /// </summary>
    public class JSONClass : JSONNode
    {
        private readonly List<KeyValuePair<string, JSONNode>> _items = new List<KeyValuePair<string, JSONNode>>();

        /// <summary>
        /// Linear search; keys stay unique because Add replaces an existing key instead of adding a
        /// second.
        /// </summary>
        private int IndexOf(string aKey) { return _items.FindIndex(x => x.Key == aKey); }

        public override JSONNode this[string aKey]
        {
            // A missing key gives a lazy creator bound to that key, so writing through it adds the
            // key.
            get { int i = IndexOf(aKey); return i < 0 ? new JSONLazyCreator(this, aKey) : _items[i].Value; }
            // Goes through Add, so an existing key is replaced in place and a null or empty key
            // gets a generated name.
            set { Add(aKey, value); }
        }
        public override JSONNode this[int aIndex]
        {
            // Unlike the string indexer, an out-of-range int read gives null.
            get { return aIndex < 0 || aIndex >= _items.Count ? null : _items[aIndex].Value; }
            // An out-of-range write is ignored; an in-range one keeps the key and swaps only the
            // value.
            set { if (aIndex >= 0 && aIndex < _items.Count) _items[aIndex] = new KeyValuePair<string, JSONNode>(_items[aIndex].Key, value); }
        }
        public override int count { get { return _items.Count; } }
        public override IEnumerable<JSONNode> childs { get { return _items.Select(x => x.Value); } }

        /// <summary>An existing key is replaced in place; a null or empty key gets a new unique name.</summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            if (string.IsNullOrEmpty(aKey)) aKey = Guid.NewGuid().ToString();
            int i = IndexOf(aKey);
            if (i < 0) _items.Add(new KeyValuePair<string, JSONNode>(aKey, aItem));
            else _items[i] = new KeyValuePair<string, JSONNode>(aKey, aItem);
        }
        public override JSONNode Remove(string aKey)
        {
            int i = IndexOf(aKey);
            if (i < 0) return null;
            JSONNode n = _items[i].Value;
            _items.RemoveAt(i);
            return n;
        }
        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= _items.Count) return null;
            JSONNode n = _items[aIndex].Value;
            _items.RemoveAt(aIndex);
            return n;
        }
        public override JSONNode Remove(JSONNode aNode)
        {
            // Matches by reference, not by value; the first match is removed.
            int i = _items.FindIndex(x => ReferenceEquals(x.Value, aNode));
            return i < 0 ? null : Remove(i);
        }
        public override bool HasChild(string aKey) { return IndexOf(aKey) >= 0; }
        public override string Key(JSONNode aChild)
        {
            // Matches by reference; a node not held here gives null.
            int i = _items.FindIndex(x => ReferenceEquals(x.Value, aChild));
            return i < 0 ? null : _items[i].Key;
        }
        /// <summary>
        /// This hides the base enumerator rather than overriding it: through a JSONNode reference
        /// the base one runs.
        /// </summary>
        public new IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { return _items.GetEnumerator(); }

        internal override void Write(StringBuilder aSB, JSONFormat aFormat, int aLevel)
        {
            aSB.Append('{');
            for (int i = 0; i < _items.Count; i++)
            {
                if (i > 0) aSB.Append(',');
                NewLine(aSB, aFormat, aLevel + 1);
                string key = _items[i].Key;
                // A key is written bare only when a format is given, does not ask to quote every
                // key, and the key is non-empty with letters, digits or '_' only. The length test
                // is needed because All is true for an empty string.
                if (aFormat == null || aFormat.quoteAllKeys || !key.All(c => char.IsLetterOrDigit(c) || c == '_') || key.Length == 0) WriteString(aSB, key, aFormat);
                else aSB.Append(key);
                // Without a format the separator is a plain colon.
                aSB.Append(aFormat == null ? ":" : aFormat.keyValueSeparator);
                if (_items[i].Value == null) aSB.Append("null"); else _items[i].Value.Write(aSB, aFormat, aLevel + 1);
            }
            if (_items.Count > 0) NewLine(aSB, aFormat, aLevel);
            aSB.Append('}');
        }
    }
}
