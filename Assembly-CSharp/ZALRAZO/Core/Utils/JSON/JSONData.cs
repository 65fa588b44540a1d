using System.Text;

namespace ZALRAZO.Core.Utils.JSON
{
    /// <summary>
    /// A plain value kept as text. The tag says how it was given: Value (a string) is written quoted, a number or bool bare;
    /// tag 0 marks a bare literal such as null.
    /// </summary>
    public class JSONData : JSONNode
    {
        private string _data;
        public JSONBinaryTag tag { get; private set; }

        public JSONData(string aData) : this(aData, JSONBinaryTag.Value) { }
        public JSONData(string aData, JSONBinaryTag aTag) { _data = aData; tag = aTag; }

        public override string value { get { return _data; } set { _data = value; tag = JSONBinaryTag.Value; } }
        protected internal override void SetData(string aText, JSONBinaryTag aTag) { _data = aText; tag = aTag; }

        internal override void Write(StringBuilder aSB, JSONFormat aFormat, int aLevel)
        {
            if (tag == JSONBinaryTag.Value || (aFormat != null && aFormat.quoteAllValues)) WriteString(aSB, _data, aFormat);
            else aSB.Append(_data);
        }
    }
}
