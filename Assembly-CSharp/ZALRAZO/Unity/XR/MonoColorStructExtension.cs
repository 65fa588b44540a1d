/*
 * Binary and JSON serialization for MonoColorStruct. The binary list layout is an Int32 count
 * followed by the items, each one an Int32 marker of 1, the name string and the color. The readers
 * mirror the writers call for call, so both sides must keep the same order.
 */
using System.Collections.Generic;

using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Utils.JSON;

using UnityEngine;

namespace ZALRAZO.Unity.XR
{
  public static class MonoColorStructExtension
  {
    /// <summary>
    /// Read list of MonoColorStruct
    /// </summary>
    public static List<MonoColorStruct> ReadMonoColorStructList(this SerializationReader sr)
    {
      int len = sr.ReadInt32();

      // A negative count reads as a null list, and the writer never produces one because it writes
      // the list's Count.
      if (len < 0)
      {
        return null;
      }

      var list = new List<MonoColorStruct>(len);

      for (int i = 0; i < len; ++i)
      {
        list.Add(sr.ReadMonoColorStruct());
      }
      return list;
    }

    /// <summary>
    /// Read a MonoColorStruct
    /// </summary>
    public static MonoColorStruct ReadMonoColorStruct(this SerializationReader sr)
    {
      var _monoColor = new MonoColorStruct();

      // Any marker other than 1 returns a default struct without reading a name or color.
      if (sr.ReadInt32() == 1)
      {
        _monoColor.name = sr.ReadString();
        _monoColor.color = sr.ReadColor();
      }

      return _monoColor;
    }

    /// <summary>
    /// Write list of MonoColorStruct
    /// </summary>
    public static void Write(this SerializationWriter sw, List<MonoColorStruct> monoColorStructs)
    {
      sw.Write(monoColorStructs.Count);
      for (int i = 0; i < monoColorStructs.Count; ++i)
      {
        sw.Write(monoColorStructs[i]);
      }
    }

    /// <summary>
    /// Write a MonoColorStruct
    /// </summary>
    public static void Write(this SerializationWriter sw, MonoColorStruct monoColorStruct)
    {
      sw.Write(1);
      sw.Write(monoColorStruct.name);
      sw.Write(monoColorStruct.color);
    }

    public static void WriteJSONNode(this MonoColorStruct monoColor, JSONNode parent)
    {
      // The version field is written, but ReadJSONNode does not check it.
      parent["version"].AsInt = 1;
      parent["name"] = monoColor.name;
      parent["color"].AsObject.WriteColor(monoColor.color);
    }

    public static MonoColorStruct ReadJSONNode(this JSONNode parent)
    {
      return new MonoColorStruct()
      {
        name = parent["name"],
        color = parent["color"].ReadColor()
      };
    }
  }
}
