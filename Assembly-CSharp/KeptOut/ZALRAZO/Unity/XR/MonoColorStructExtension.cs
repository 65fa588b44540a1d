/*
 * Binary read and write helpers for MonoColorStruct over SerializationReader and
 * SerializationWriter. A list is stored as an Int32 count followed by each struct as its version,
 * name and color; materialName is not stored.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity.Serialization;

namespace ZALRAZO.Unity.XR
{
    public static class MonoColorStructExtension
    {
        public static List<Unity.XR.MonoColorStruct> ReadMonoColorStructList(this SerializationReader sr)
        {
            Int32 count = sr.ReadInt32();
            // A negative count reads back as a null list rather than an empty one.
            if (count < 0)
            {
                return null;
            }

            List<Unity.XR.MonoColorStruct> monoColorStructs = new List<Unity.XR.MonoColorStruct>(count);
            for (int i = 0; i < count; i++)
            {
                monoColorStructs.Add(sr.ReadMonoColorStruct());
            }
            return monoColorStructs;
        }

        public static Unity.XR.MonoColorStruct ReadMonoColorStruct(this SerializationReader sr)
        {        
            Unity.XR.MonoColorStruct mStruct = new Unity.XR.MonoColorStruct();
            // When the stored version differs from __VERSION, only the version integer is consumed
            // and a default struct is returned.
            if (sr.ReadInt32() == Unity.XR.MonoColorStruct.__VERSION)
            {
                mStruct.name = sr.ReadString();
                mStruct.color = sr.ReadColor();
            }
            
            return mStruct;
        }

        public static void Write(this SerializationWriter sw, List<Unity.XR.MonoColorStruct> monoColorStructs)
        {
            sw.Write(monoColorStructs.Count);
            for (int i = 0; i < monoColorStructs.Count; i++)
            {
                sw.Write(monoColorStructs[i]);
            }
        }

        public static void Write(this SerializationWriter sw, Unity.XR.MonoColorStruct monoColorStruct)
        {
            sw.Write(Unity.XR.MonoColorStruct.__VERSION);
            sw.Write(monoColorStruct.name);
            sw.Write(monoColorStruct.color);
        }
    }
}
