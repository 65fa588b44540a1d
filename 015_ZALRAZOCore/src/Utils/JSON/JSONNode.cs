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
