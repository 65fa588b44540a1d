/*
 * Saves and loads objects as either pretty-printed JSON or binary data, choosing the format by
 * whether the path's extension is exactly ".json". Both formats carry the same base block: a
 * SerializationHeader, then GUID, type, class name, active flag and file name. On the binary side,
 * ISerializable links the two directions: GetObjectData writes through WriteBase, and the
 * protected constructor reads back through ReadBase. On the JSON side, WriteJSON and ReadJSON do
 * the same, and subclasses extend them by overriding the virtual methods and working on the root
 * node they return. Most failures are logged through Unity rather than thrown.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Log;
using UnityEngine;

namespace ZALRAZO.Core.Unity.Serialization
{
	[Serializable]
	public abstract class BaseFile : System.Runtime.Serialization.ISerializable, IBaseFile
	{
		/// <summary>
		/// Highest header version this code accepts. A header whose version is 0 or above this
		/// value is still stored, but GUID, type and the other base fields keep their current
		/// values.
		/// </summary>
		public const int VERSION = 1;

		private SerializationHeader _header;

		public string GUID { get; set; } = string.Empty;
		public string type { get; set; } = "none";

		public SerializationHeader header
		{
			get => _header;
			set => _header = value;
		}

		public string typeOfClass { get; set; }
		public bool active { get; set; }
		public string fileName { get; set; }

		public abstract float contentVersion { get; }

		public void Serialize(string fileName)
		{
			try
			{
				// The comparison is exact and case-sensitive, so "save.json" is written as JSON
				// while "save.JSON" goes to the binary formatter.
				if (new FileInfo(fileName).Extension == ".json")
				{
					var rootNode = WriteJSON(fileName);
					File.WriteAllText(fileName, rootNode.ToString(JSONFormat.PrettyPrint));
				}
				else
				{
					using (Stream fileStream = File.Create(fileName))
					{
						LazyBinaryFormatter.Create().Serialize(fileStream, this);
					}
				}
			}
			catch (IOException e)
			{
				// Only IOException is caught here; other failures, such as serialization errors,
				// propagate to the caller.
				Debug.LogException(e);
			}
		}

		public async Task SerializeAsync(string fileName)
		{
			try
			{
				if (new FileInfo(fileName).Extension == ".json")
				{
					JSONNode rootNode = WriteJSON(fileName);
					await File.WriteAllTextAsync(fileName, rootNode.ToString(JSONFormat.PrettyPrint));
				}
				else
				{
					using Stream fileStream = File.Create(fileName);
					// Only the JSON branch is awaited; the binary branch runs synchronously on the
					// calling thread.
					LazyBinaryFormatter.Create().Serialize(fileStream, this);
				}
			}
			catch (IOException e)
			{
				Debug.LogException(e);
			}
		}

		public static T Deserialize<T>(string file)
		{
			BaseFile obj = null;
			try
			{
				if (new FileInfo(file).Extension != ".json")
				{
					using (Stream fileStream = File.OpenRead(file))
					{
						// Retrieve the binary formatted data.
						obj = LazyBinaryFormatter.Create().Deserialize(fileStream) as BaseFile;
					}
				}
				else
				{
					// A JSON file is read into whatever T constructs. If T is not a BaseFile, the
					// cast gives null and ReadJSON then throws, which the IOException handler does
					// not catch.
					obj = Activator.CreateInstance<T>() as BaseFile;
					obj.ReadJSON(file);
				}
			}
			catch (IOException e)
			{
				Debug.LogException(e);
			}

			// Going through object is what allows an unconstrained T to be cast from BaseFile; a
			// null obj comes back as null when T is a reference type.
			return (T) (object) obj;
		}

		/// <summary>
		/// Loads a file without knowing its concrete type in advance; any failure is logged and
		/// gives null.
		/// </summary>
		public static BaseFile DeserializeBase(string file)
		{
			BaseFile obj = null;
			if (new FileInfo(file).Extension != ".json")
			{
				try
				{
					using (Stream fileStream = File.OpenRead(file))
					{
						// Retrieve the binary formatted data.
						obj = LazyBinaryFormatter.Create().Deserialize(fileStream) as BaseFile;
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			else
			{
				JSONNode rootNode = null;
				try
				{
					rootNode = JSONNode.Parse(File.ReadAllText(file));
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}

				if (rootNode != null)
				{
					// The concrete type comes from base.typeName, which WriteJSONBase fills with
					// the full type name. It must resolve to a non-abstract BaseFile subtype, or
					// null is returned.
					var type = TypeCache.GetType(rootNode["base"].AsObject["typeName"]);
					if (type != null && !type.IsAbstract && typeof(BaseFile).IsAssignableFrom(type))
					{
						obj = Activator.CreateInstance(type) as BaseFile;
						// Passing the parsed root avoids reading and parsing the file a second
						// time.
						obj.ReadJSON(file, rootNode);
					}
				}
			}

			return obj;
		}

		/// <summary>
		/// Same steps as DeserializeBase, except that JSON text is read asynchronously; binary
		/// files are still read synchronously.
		/// </summary>
		public static async Task<BaseFile> DeserializeBaseAsync(string file)
		{
			BaseFile obj = null;
			if (new FileInfo(file).Extension != ".json")
			{
				try
				{
					using (Stream fileStream = File.OpenRead(file))
					{
						// Retrieve the binary formatted data.
						obj = LazyBinaryFormatter.Create().Deserialize(fileStream) as BaseFile;
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			else
			{
				JSONNode rootNode = null;
				try
				{
					string json = await File.ReadAllTextAsync(file);
					rootNode = JSONNode.Parse(json);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}

				if (rootNode != null)
				{
					var type = TypeCache.GetType(rootNode["base"].AsObject["typeName"]);
					if (type != null && !type.IsAbstract && typeof(BaseFile).IsAssignableFrom(type))
					{
						obj = Activator.CreateInstance(type) as BaseFile;
						obj.ReadJSON(file, rootNode);
					}
				}
			}

			return obj;
		}

		public BaseFile()
		{
		}

		/// <summary>
		/// The reader that ReadBase returns is discarded here, so this constructor restores only
		/// the base block.
		/// </summary>
		protected BaseFile(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			ReadBase(info, context);
		}

		public virtual SerializationReader ReadBase(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			SerializationReader reader = SerializationReader.GetReader(info);
			ReadBase(ref reader);
			return reader;
		}

		/// <summary>
		/// Fields must be read in the order WriteBase writes them: header, GUID, type, class name,
		/// active flag, file name. The header is kept even when its version is rejected.
		/// </summary>
		public void ReadBase(ref SerializationReader sr)
		{
			try
			{
				header = sr.ReadHeader();
				if (header.version > 0 && header.version <= VERSION)
				{
					GUID = sr.ReadString();
					type = sr.ReadString();
					typeOfClass = sr.ReadString();
					active = sr.ReadBoolean();
					fileName = sr.ReadString();
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		public virtual JSONNode ReadJSON(string fileName, JSONNode rootNode = null)
		{
			return ReadJSONBase(fileName, rootNode);
		}

		/// <summary>
		/// Parses the file only when no root is supplied. Returns the root, or null when reading or
		/// parsing failed, so overrides can read their own nodes from it.
		/// </summary>
		public JSONNode ReadJSONBase(string fileName, JSONNode rootNode = null)
		{
			if (rootNode == null)
			{
				try
				{
					rootNode = JSONNode.Parse(File.ReadAllText(fileName));
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}

			if (rootNode != null)
			{
				header = SerializationHeader.GetHeaderFromJSON(rootNode);
				var baseNode = rootNode["base"].AsObject;
				if (header.version > 0 && header.version <= VERSION)
				{
					GUID = (string) baseNode["guid"];
					type = (string) baseNode["type"];
					typeOfClass = (string) baseNode["typeName"];
					active = baseNode["active"].AsBool;
					this.fileName = (string) baseNode["fileName"];
				}
			}

			return rootNode;
		}

		public virtual SerializationWriter WriteBase(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			SerializationWriter writer = SerializationWriter.GetWriter();
			WriteBase(ref writer);

			return writer;
		}

		/// <summary>
		/// An empty GUID is replaced with a new one before writing, so the first save gives the
		/// object an identifier that later saves reuse.
		/// </summary>
		public void WriteBase(ref SerializationWriter sw)
		{
			sw.Write(header);
			if (string.IsNullOrEmpty(GUID))
			{
				GUID = Guid.NewGuid().ToString();
			}

			sw.Write(GUID);
			sw.Write(type);
			// The binary block stores the short type name, while the JSON block stores the full
			// name that DeserializeBase looks up.
			sw.Write(GetType().Name);
			sw.Write(active);
			sw.Write(fileName);
		}

		public virtual JSONNode WriteJSON(string fileName)
		{
			return WriteJSONBase(fileName);
		}

		public JSONNode WriteJSONBase(string fileName)
		{
			JSONNode rootNode = new JSONClass();
			try
			{
				// Adds a "header" object to the root; the base fields go into a sibling "base"
				// object, which the JSON loaders read back.
				header.GetJSONNode(rootNode);
				var baseNode = rootNode["base"].AsObject;
				if (string.IsNullOrEmpty(GUID))
				{
					GUID = Guid.NewGuid().ToString();
				}

				baseNode["guid"] = GUID;
				baseNode["type"] = type;
				baseNode["typeName"] = GetType().FullName;
				baseNode["active"].AsBool = active;
				baseNode["fileName"] = this.fileName;
			}
			catch (Exception e)
			{
				// On error, the partly filled root is still returned and written to disk.
				Debug.LogException(e);
			}

			return rootNode;
		}

		public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// The whole base block is encoded by a SerializationWriter and then added to info,
			// where GetReader later looks for it.
			SerializationWriter writer = WriteBase(info, context);
			writer.AddToInfo(info);
		}

		private static ZALRAZO.Core.Utils.Log.ILogger _logger;
		public static ZALRAZO.Core.Utils.Log.ILogger logger
		{
			get
			{
				// Resolved lazily on first use. If no ILogging implementation is registered, the
				// field stays null and the lookup is retried on the next access.
				if (_logger == null)
				{
					var iLog = Implementator.Get<ILogging>();
					if (iLog != null) _logger = iLog.Get("UnityLogger", "SERIALIZATION");
				}

				return _logger;
			}
		}

		/// <summary>
		/// Calls to these methods are removed at compile time unless DEBUG_SERIALIZATION is
		/// defined.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_SERIALIZATION")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_SERIALIZATION")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_SERIALIZATION")]
		public static void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}
	}
}
