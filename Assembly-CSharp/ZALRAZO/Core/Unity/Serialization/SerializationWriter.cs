using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;

namespace ZALRAZO.Core.Unity.Serialization
{
	/// <summary>
	/// Writes the layout SerializationReader reads back; AddToInfo stores the bytes as the "X" entry.
	/// </summary>
	public class SerializationWriter : BinaryWriter
	{
		public SerializationWriter(Stream s) : base(s)
		{
		}

		public static SerializationWriter GetWriter()
		{
			return new SerializationWriter(new MemoryStream());
		}

		public void AddToInfo(SerializationInfo info)
		{
			Flush();
			// Flush before ToArray so buffered bytes reach the stream; ToArray copies the whole
			// stream whatever its Position.
			info.AddValue("X", ((MemoryStream)BaseStream).ToArray());
		}

		public override void Write(string value)
		{
			// A one-byte ObjType tag comes first so a null string can be told apart from an empty
			// one; only a non-null string writes its length-prefixed text after it.
			Write((byte)(value == null ? ObjType.nullType : ObjType.stringType));
			if (value != null) base.Write(value);
		}

		public override void Write(byte[] value)
		{
			// The Int32 length -1 marks a null array and 0 an empty one, so the reader can restore
			// either.
			Write(value == null ? -1 : value.Length);
			if (value != null) base.Write(value);
		}

		public void Write(DateTime value)
		{
			Write(value.Ticks);
		}

		public void Write(SerializationHeader header)
		{
			Write(header.version);
			// A first save stamps the creation time with now; the second DateTime is always the
			// save time. The field order must match the reader.
			Write(header.firstCreation ? DateTime.Now : header.creationTime);
			Write(DateTime.Now);
			Write(header.creationAuthor);
			Write(header.lastAuthor);
		}

		public void Write(Color value)
		{
			Write(value.r); Write(value.g); Write(value.b); Write(value.a);
		}

		public void Write(Vector3 value)
		{
			Write(value.x); Write(value.y); Write(value.z);
		}

		public void Write(List<Vector3> list)
		{
			Write(list == null ? -1 : list.Count);
			if (list != null) foreach (Vector3 v in list) Write(v);
		}
	}
}
