/*
 * Declares the members a file object exposes: a header, identifiers, an active flag, a file name
 * and a Serialize call. It also declares a JSON or Binary file-type choice and a byte-sized set of
 * type tags.
 */
using System.Runtime.CompilerServices;

using ZALRAZO.Core.Unity.Serialization;

namespace ZALRAZO.Core.Unity.Serialization
{
    public enum FileType { JSON, Binary }
    public interface IBaseFile
    { 
        SerializationHeader header { get; set; }
        string GUID { get; set; }
        string type { get; set; }
        string typeOfClass { get; set; }
        bool active { get; set; }
        string fileName { get; set; }
        void Serialize(string fileName);
    }
    /// <summary>
    /// Values come from position, from nullType = 0 to otherType = 24. If these tags are ever
    /// written out, inserting a member would shift every later value.
    /// </summary>
    internal enum ObjType : byte
    {
        nullType,
        boolType,
        byteType,
        uint16Type,
        uint32Type,
        uint64Type,
        sbyteType,
        int16Type,
        int32Type,
        int64Type,
        charType,
        stringType,
        singleType,
        doubleType,
        decimalType,
        dateTimeType,
        byteArrayType,
        charArrayType,
        colorType,
        quaternionType,
        vector3Type,
        vector3ArrayType,
        vector2Type,
        vector2ArrayType,
        otherType,
    }
}
