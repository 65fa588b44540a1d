namespace ZALRAZO.Core.Utils.JSON
{
    /// <summary>
    /// Stands for a missing key or index. It reads as empty and equals null; the first write creates the real node and
    /// attaches it to the parent under the key (or appends it when there is no key), later writes go to that node.
    /// </summary>
    public class JSONLazyCreator : JSONNode
    {
        private readonly JSONNode _parent;
        private readonly string _key;
        private JSONNode _made;

        public JSONLazyCreator(JSONNode aParent) : this(aParent, null) { }
        public JSONLazyCreator(JSONNode aParent, string aKey) { _parent = aParent; _key = aKey; }

        private T Make<T>() where T : JSONNode, new()
        {
            if (_made is T t) return t;
            t = new T();
            Attach(t);
            return t;
        }
        private void Attach(JSONNode aNode)
        {
            _made = aNode;
            if (_key == null) _parent.Add(aNode); else _parent.Add(_key, aNode);
        }

        public override JSONNode this[int aIndex]
        {
            get { return _made != null ? _made[aIndex] : new JSONLazyCreator(this); }
            set { Make<JSONArray>()[aIndex] = value; }
        }
        public override JSONNode this[string aKey]
        {
            get { return _made != null ? _made[aKey] : new JSONLazyCreator(this, aKey); }
            set { Make<JSONClass>()[aKey] = value; }
        }
        public override void Add(string aKey, JSONNode aItem)
        {
            if (aKey == null) Make<JSONArray>().Add(aItem); else Make<JSONClass>().Add(aKey, aItem);
        }
        public override string value
        {
            get { return _made != null ? _made.value : string.Empty; }
            set { SetData(value, JSONBinaryTag.Value); }
        }
        protected internal override void SetData(string aText, JSONBinaryTag aTag)
        {
            if (_made is JSONData) _made.SetData(aText, aTag);
            else Attach(new JSONData(aText, aTag));
        }
        public override JSONArray AsArray { get { return Make<JSONArray>(); } }
        public override JSONClass AsObject { get { return Make<JSONClass>(); } }
    }
}
