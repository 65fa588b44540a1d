using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace ZALRAZO.Core.Unity.Serialization
{
	/// <summary>
	/// Binary formatter for ISerializable objects whose entries are byte arrays (what SerializationWriter.AddToInfo stores):
	/// the type name, then each entry; reading calls the type's (SerializationInfo, StreamingContext) constructor,
	/// for a BaseFile type only (the files BaseFile.Serialize writes).
	/// </summary>
	public class LazyBinaryFormatter
	{
		private static readonly StreamingContext _context = new StreamingContext(StreamingContextStates.File);

		public static LazyBinaryFormatter Create()
		{
			return new LazyBinaryFormatter();
		}

		public void Serialize(Stream stream, object graph)
		{
			SerializationInfo info = new SerializationInfo(graph.GetType(), new FormatterConverter());
			((ISerializable)graph).GetObjectData(info, _context);
			using BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true);
			writer.Write(graph.GetType().AssemblyQualifiedName);
			writer.Write(info.MemberCount);
			foreach (SerializationEntry entry in info)
			{
				byte[] bytes = (byte[])entry.Value;
				writer.Write(entry.Name);
				writer.Write(bytes.Length);
				writer.Write(bytes);
			}
		}

		public object Deserialize(Stream stream)
		{
			using BinaryReader reader = new BinaryReader(stream, Encoding.UTF8, true);
			Type type = Type.GetType(reader.ReadString(), true);
			if (!typeof(BaseFile).IsAssignableFrom(type))
				throw new SerializationException(type + " is not a file type");
			SerializationInfo info = new SerializationInfo(type, new FormatterConverter());
			for (int count = reader.ReadInt32(); count > 0; count--)
				info.AddValue(reader.ReadString(), reader.ReadBytes(reader.ReadInt32()));
			return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { info, _context }, null);
		}
	}
}
