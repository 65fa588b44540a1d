/*
 * Decodes the binary layout used by the serialization classes, building on BinaryReader. Each
 * string is preceded by a tag byte, and each collection by an Int32 count in which a negative
 * value means null. ReadObject reads an ObjType tag byte and dispatches to the matching typed
 * read; the generic list, array and dictionary readers use it for every element. Reads consume
 * bytes in a fixed order, so callers must read fields in exactly the order they were written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using ZALRAZO.Core.Utils;
using UnityEngine;
using Object = System.Object;

namespace ZALRAZO.Core.Unity.Serialization
{
	public class SerializationReader : BinaryReader
	{
		public SerializationReader(Stream s) : base(s)
		{
		}

		public static SerializationReader GetReader(SerializationInfo info)
		{
			// The payload is one byte array stored under the key "X" in the SerializationInfo, and
			// the returned reader wraps it in a MemoryStream.
			MemoryStream stream = new MemoryStream((byte[])info.GetValue("X", typeof(byte[])));
			return new SerializationReader(stream);
		}

		public override string ReadString()
		{
			// This override makes every string read, including the author names in ReadHeader,
			// expect a tag byte first. Any tag other than the string tag gives null and consumes
			// only that byte.
			return ReadByte() == (byte)ObjType.stringType ? base.ReadString() : null;
		}

		public string[] ReadStringArray()
		{
			int subCount = ReadInt32();
			// A negative count gives null and zero gives an empty array. For example, a count of 2
			// is followed by two tagged strings.
			if (subCount < 0) return null;
			string[] strings = new string[subCount];
			for (int i = 0; i < subCount; i++)
			{
				strings[i] = ReadString();
			}

			return strings;
		}

		public List<string> ReadStringList()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			List<string> strings = new List<string>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				strings.Add(ReadString());
			}

			return strings;
		}

		public byte[] ReadByteArray()
		{
			int subCount = ReadInt32();
			// Zero returns the shared empty array rather than a new one, and a negative count
			// returns null; bytes are read one at a time.
			if (subCount > 0)
			{
				byte[] bytes = new byte[subCount];
				for (int i = 0; i < subCount; i++)
				{
					bytes[i] = ReadByte();
				}

				return bytes;
			}

			if (subCount < 0) return null;
			return Array.Empty<byte>();
		}

		public List<byte> ReadByteList()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			List<byte> bytes = new List<byte>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				bytes.Add(ReadByte());
			}

			return bytes;
		}

		public char[] ReadCharArray()
		{
			int subCount = ReadInt32();
			if (subCount > 0)
			{
				// The count is a number of characters, not bytes; ReadChars decodes as many bytes
				// as the reader's encoding needs to produce them.
				return ReadChars(subCount);
			}

			if (subCount < 0) return null;
			return Array.Empty<char>();
		}

		public int[] ReadInt32Array()
		{
			int subCount = ReadInt32();
			if (subCount > 0)
			{
				int[] ints = new int[subCount];
				for (int i = 0; i < subCount; i++)
				{
					ints[i] = ReadInt32();
				}

				return ints;
			}

			if (subCount < 0) return null;
			return Array.Empty<int>();
		}

		public List<int> ReadInt32List()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			List<int> ints = new List<int>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				ints.Add(ReadInt32());
			}

			return ints;
		}

		public int[][] Read2DInt32Array()
		{
			int subCount = ReadInt32();
			if (subCount > 0)
			{
				int[][] data = new int[subCount][];
                for (int i = 0; i < subCount; i++)
                {
	                // Each row carries its own count, so any row can be null or empty
	                // independently of the outer array.
	                data[i] = ReadInt32Array();
                }
                return data;
			}

			if (subCount < 0) return null;
			return Array.Empty<int[]>();
		}

		public DateTime ReadDateTime()
		{
			// The value is rebuilt from raw ticks alone, so its Kind is always Unspecified.
			long ticks = ReadInt64();
			return new DateTime(ticks);
		}

		public Color ReadColor()
		{
			// C# evaluates arguments left to right, so the four floats are read as r, g, b, a; the
			// writer must emit them in that order. The same holds for the quaternion and vector
			// reads.
			return new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
		}

		public Color[] ReadColorArray()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			// Unlike the vector and int array readers, a count of zero here allocates a new empty
			// array.
			Color[] array = new Color[subCount];
			for (int i = 0; i < subCount; i++)
			{
				array[i] = ReadColor();
			}

			return array;
		}

		public List<Color> ReadColorList()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			List<Color> list = new List<Color>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				list.Add(ReadColor());
			}

			return list;
		}

		public Quaternion ReadQuaternion()
		{
			return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
		}

		public Quaternion[] ReadQuaternionArray()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			Quaternion[] array = new Quaternion[subCount];
			for (int i = 0; i < subCount; i++)
			{
				array[i] = ReadQuaternion();
			}

			return array;
		}

		public List<Quaternion> ReadQuaternionList()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			List<Quaternion> list = new List<Quaternion>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				list.Add(ReadQuaternion());
			}

			return list;
		}

		public Bounds ReadBounds()
		{
			// Consumes four Vector3 values, 48 bytes in all, assigned to center, max, min and size
			// in that order through the Bounds property setters.
			Bounds bounds = new Bounds
			{
				center = ReadVector3(), 
				max = ReadVector3(), 
				min = ReadVector3(), 
				size = ReadVector3()
			};

			return bounds;
		}

		public Bounds[] ReadBoundsArray()
		{
			int subCount = ReadInt32();
			if (subCount < 0)
				return null;

			Bounds[] array = new Bounds[subCount];
			for (int i = 0; i < subCount; i++)
			{
				array[i] = ReadBounds();
			}

			return array;
		}

		public List<Bounds> ReadBoundsList()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			List<Bounds> list = new List<Bounds>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				list.Add(ReadBounds());
			}

			return list;
		}

		public Dictionary<int, Bounds> ReadBoundsDictionary()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			Dictionary<int, Bounds> dictionary = new Dictionary<int, Bounds>();
			for (int i = 0; i < subCount; i++)
			{
				int key = ReadInt32();
				Bounds val = ReadBounds();
				// Indexer assignment means a repeated key keeps the last value read instead of
				// throwing.
				dictionary[key] = val;
			}

			return dictionary;
		}

		public Vector2 ReadVector2()
		{
			return new Vector2(ReadSingle(), ReadSingle());
		}

		public Vector2[] ReadVector2Array()
		{
			int subCount = ReadInt32();
			if (subCount > 0)
			{
				Vector2[] array = new Vector2[subCount];
				for (int i = 0; i < subCount; i++)
				{
					array[i] = ReadVector2();
				}

				return array;
			}

			if (subCount < 0) return null;
			return Array.Empty<Vector2>();
		}

		public List<Vector2> ReadVector2List()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			List<Vector2> list = new List<Vector2>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				list.Add(ReadVector2());
			}

			return list;
		}

		public List<Vector2[]> ReadVector2ListArray()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			List<Vector2[]> list = new List<Vector2[]>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				// Inner arrays carry only a count and no null marker, so a count of zero gives an
				// empty array and no list element comes back null.
				Vector2[] array = new Vector2[ReadInt32()];
				for (int j = 0; j < array.Length; j++)
				{
					array[j] = ReadVector2();
				}

				list.Add(array);
			}

			return list;
		}

		public Vector3 ReadVector3()
		{
			return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
		}

		public Vector3[] ReadVector3Array()
		{
			int subCount = ReadInt32();
			if (subCount > 0)
			{
				Vector3[] array = new Vector3[subCount];
				for (int i = 0; i < subCount; i++)
				{
					array[i] = ReadVector3();
				}

				return array;
			}

			if (subCount < 0) return null;
			return Array.Empty<Vector3>();
		}

		public List<Vector3> ReadVector3List()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			List<Vector3> list = new List<Vector3>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				list.Add(ReadVector3());
			}

			return list;
		}

		public List<Vector3[]> ReadVector3ListArray()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			List<Vector3[]> list = new List<Vector3[]>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				Vector3[] array = new Vector3[ReadInt32()];
				for (int j = 0; j < array.Length; j++)
				{
					array[j] = ReadVector3();
				}

				list.Add(array);
			}

			return list;
		}

		public Vector4 ReadVector4()
		{
			return new Vector4(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
		}

		public Vector4[] ReadVector4Array()
		{
			int subCount = ReadInt32();
			if (subCount > 0)
			{
				Vector4[] array = new Vector4[subCount];
				for (int i = 0; i < subCount; i++)
				{
					array[i] = ReadVector4();
				}

				return array;
			}

			if (subCount < 0) return null;
			return Array.Empty<Vector4>();
		}

		public List<Vector4> ReadVector4List()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			List<Vector4> list = new List<Vector4>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				list.Add(ReadVector4());
			}

			return list;
		}

		public List<Vector4[]> ReadVector4ListArray()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			List<Vector4[]> list = new List<Vector4[]>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				Vector4[] array = new Vector4[ReadInt32()];
				for (int j = 0; j < array.Length; j++)
				{
					array[j] = ReadVector4();
				}

				list.Add(array);
			}

			return list;
		}

		public IList<T> ReadList<T>()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			IList<T> list = new List<T>(subCount);
			for (int i = 0; i < subCount; i++)
			{
				// Each element is a tagged object, and the cast must match the boxed type exactly.
				// An int32-tagged value read through ReadList<long> throws InvalidCastException,
				// while a null-tagged element becomes null for reference types.
				list.Add((T)ReadObject());
			}

			return list;
		}

		public T[] ReadArray<T>()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			T[] list = new T[subCount];
			for (int i = 0; i < subCount; i++)
			{
				list[i] = (T)ReadObject();
			}

			return list;
		}

		public IDictionary<T, U> ReadDictionary<T, U>()
		{
			int subCount = ReadInt32();
			if (subCount < 0) return null;
			IDictionary<T, U> dictionary = new Dictionary<T, U>();
			for (int i = 0; i < subCount; i++)
			{
				// The key is read before the value. A repeated key keeps the last value read, and
				// a null key makes the Dictionary indexer throw.
				dictionary[(T)ReadObject()] = (U)ReadObject();
			}

			return dictionary;
		}

		public SerializationHeader ReadHeader()
		{
			// The fields are read as version, creation ticks, last-edit ticks, then two tagged
			// author strings. firstCreation is false, so GetJSONNode keeps the stored creation
			// time when the header is written again.
			return new SerializationHeader
			{
				version = ReadInt32(), 
				creationTime = ReadDateTime(), 
				lastEditTime = ReadDateTime(), 
				creationAuthor = ReadString(), 
				lastAuthor = ReadString(), 
				firstCreation = false
			};
		}

		public object ReadObject()
		{
			ObjType type = (ObjType)ReadByte();
			switch (type)
			{
				case ObjType.boolType:
					return ReadBoolean();
				case ObjType.byteType:
					return ReadByte();
				case ObjType.uint16Type:
					return ReadUInt16();
				case ObjType.uint32Type:
					return ReadUInt32();
				case ObjType.uint64Type:
					return ReadUInt64();
				case ObjType.sbyteType:
					return ReadSByte();
				case ObjType.int16Type:
					return ReadInt16();
				case ObjType.int32Type:
					return ReadInt32();
				case ObjType.int64Type:
					return ReadInt64();
				case ObjType.charType:
					return ReadChar();
				case ObjType.stringType:
					// The tag byte has already been consumed, so the base BinaryReader string read
					// is called directly; the override would expect a second tag.
					return base.ReadString();
				case ObjType.singleType:
					return ReadSingle();
				case ObjType.doubleType:
					return ReadDouble();
				case ObjType.decimalType:
					return ReadDecimal();
				
				case ObjType.dateTimeType:
					return ReadDateTime();
				case ObjType.byteArrayType:
					return ReadByteArray();
				case ObjType.charArrayType:
					return ReadCharArray();

				case ObjType.colorType:
					return ReadColor();

				case ObjType.quaternionType:
					return ReadQuaternion();

				case ObjType.vector3Type:
					return ReadVector3();
				case ObjType.vector3ArrayType:
					return ReadVector3Array();
				
				case ObjType.vector2Type:
					return ReadVector2();
				case ObjType.vector2ArrayType:
					return ReadVector2Array();
				
				case ObjType.otherType:
					// Any other type is embedded as formatter data and read straight from the
					// underlying stream at its current position.
					return LazyBinaryFormatter.Create().Deserialize(BaseStream);
				
				case ObjType.nullType:
				// The null tag and any unlisted tag consume only the tag byte and return null.
				default:
					return null;
			}
		}
	}
}
