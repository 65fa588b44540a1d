using System.Collections.Generic;
using System.Text;

namespace ZALRAZO.Core.Utils.JSON
{
    /// <summary>
    /// Array node. Reading an index past the end or any string key gives a JSONLazyCreator, so writing through it appends.
    /// </summary>
    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> _list = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            // Out-of-range reads never give null, so chained reads do not throw.
            get { return aIndex < 0 || aIndex >= _list.Count ? new JSONLazyCreator(this) : _list[aIndex]; }
            // Any out-of-range index, negative too, appends instead of placing at that index:
            // setting index 10 of a 2-item array stores the node at index 2.
            set { if (aIndex < 0 || aIndex >= _list.Count) _list.Add(value); else _list[aIndex] = value; }
        }
        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this); }
            // The key is ignored and the node appended.
            set { _list.Add(value); }
        }
        public override int count { get { return _list.Count; } }
        public override IEnumerable<JSONNode> childs { get { return _list; } }

        /// <summary>The key is ignored: the item is appended.</summary>
        public override void Add(string aKey, JSONNode aItem) { _list.Add(aItem); }
        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= _list.Count) return null;
            JSONNode n = _list[aIndex];
            _list.RemoveAt(aIndex);
            return n;
        }
        public override JSONNode Remove(JSONNode aNode) { return _list.Remove(aNode) ? aNode : null; }

        internal override void Write(StringBuilder aSB, JSONFormat aFormat, int aLevel)
        {
            aSB.Append('[');
            for (int i = 0; i < _list.Count; i++)
            {
                if (i > 0) aSB.Append(',');
                NewLine(aSB, aFormat, aLevel + 1);
                // A null item is written as the literal null.
                if (_list[i] == null) aSB.Append("null"); else _list[i].Write(aSB, aFormat, aLevel + 1);
            }
            // An empty array is written as "[]" with no line break inside.
            if (_list.Count > 0) NewLine(aSB, aFormat, aLevel);
            aSB.Append(']');
        }
    }
}
