using System;
using System.Text;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Core.Unity.Serialization
{
	/// <summary>
	/// This structers holds vital information of the file.
	/// </summary>
	[Serializable]
	public struct SerializationHeader : IEquatable<SerializationHeader>
	{
		/// <summary>
		/// The version of the file.
		/// </summary>
		public int version;

		/// <summary>
		/// The creation time of the file
		/// </summary>
		public DateTime creationTime { get; set; }

		/// <summary>
		/// The last edit time of the file.
		/// </summary>
		public DateTime lastEditTime { get; set; }

		/// <summary>
		/// The name of the creator.
		/// </summary>
		public string creationAuthor;

		/// <summary>
		/// The name of the last editor.
		/// </summary>
		public string lastAuthor;

		/// <summary>
		/// Is this the first time this file has been saved?
		/// </summary>
		public bool firstCreation;

		/// <summary>
		/// Gets the CSV formatted data describing the file.
		/// </summary>
		/// <returns>The CSV formatted header.</returns>
		public string GetCSVFormat()
		{
			StringBuilder sb = new StringBuilder();
			if (firstCreation)
			{
				creationTime = DateTime.Now;
			}

			lastEditTime = DateTime.Now;
			sb.Append("creationAuthor: ");
			sb.Append(creationAuthor);
			sb.Append(";creationTime: ");
			sb.Append(creationTime);
			sb.Append(";lastAuthor: ");
			sb.Append(lastAuthor);
			sb.Append(";lastEditTime: ");
			sb.Append(lastEditTime);
			sb.Append(";version: ");
			sb.Append(version);

			return sb.ToString();
		}

		public JSONNode GetJSONNode(JSONNode rootNode)
		{
			JSONClass header = rootNode["header"].AsObject;
			header["version"].AsInt = version;
			if (firstCreation)
			{
				header["creationTime"].AsLong = DateTime.Now.Ticks;
			}
			else
			{
				header["creationTime"].AsLong = creationTime.Ticks;
			}

			header["lastEditTime"].AsLong = DateTime.Now.Ticks;
			header["creationAuthor"] = creationAuthor;
			header["lastAuthor"] = lastAuthor;

			return header;
		}

		public static SerializationHeader GetHeaderFromJSON(JSONNode rootNode)
		{
			SerializationHeader serializationHeader = new SerializationHeader();

			JSONClass header = rootNode["header"].AsObject;
			serializationHeader.version = header["version"].AsInt;
			serializationHeader.creationTime = new DateTime(header["creationTime"].AsLong);
			serializationHeader.lastEditTime = new DateTime(header["lastEditTime"].AsLong);
			serializationHeader.creationAuthor = header["creationAuthor"].AsString;
			serializationHeader.lastAuthor = header["lastAuthor"].AsString;

			return serializationHeader;
		}

		public override bool Equals(object obj)
		{
			return obj is SerializationHeader sh && Equals(sh);
		}

		public bool Equals(SerializationHeader sh)
		{
			return version == sh.version &&
			       firstCreation == sh.firstCreation &&
			       creationTime == sh.creationTime &&
			       lastEditTime == sh.lastEditTime &&
			       creationAuthor == sh.creationAuthor &&
			       lastAuthor == sh.lastAuthor;
		}

		public override int GetHashCode()
		{
			int hash = 17;
			hash = hash * 23 + version.GetHashCode();
			hash = hash * 23 + firstCreation.GetHashCode();
			hash = hash * 23 + creationTime.GetHashCode();
			hash = hash * 23 + lastEditTime.GetHashCode();
			hash = hash * 23 + (creationAuthor?.GetHashCode() ?? 0);
			hash = hash * 23 + (lastAuthor?.GetHashCode() ?? 0);
			return hash;
		}
	}
}
