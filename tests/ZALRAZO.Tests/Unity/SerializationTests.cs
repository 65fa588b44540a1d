using System;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Utils.JSON;
using Xunit;

namespace ZALRAZO.Tests.Unity
{
	[Serializable]
	public class NoteFile : BaseFile
	{
		public string text;
		public SerializedImage image;
		public override float contentVersion => 1;

		public NoteFile() { }
		protected NoteFile(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public override SerializationReader ReadBase(SerializationInfo info, StreamingContext context)
		{
			SerializationReader reader = base.ReadBase(info, context);
			text = reader.ReadString();
			image = reader.ReadSerializedImage();
			return reader;
		}

		public override SerializationWriter WriteBase(SerializationInfo info, StreamingContext context)
		{
			SerializationWriter writer = base.WriteBase(info, context);
			writer.Write(text);
			writer.Write(image);
			return writer;
		}

		public override JSONNode ReadJSON(string fileName, JSONNode rootNode = null)
		{
			rootNode = base.ReadJSON(fileName, rootNode);
			text = (string)rootNode["text"];
			image = SerializedImage.ReadJSON(rootNode["image"]);
			return rootNode;
		}

		public override JSONNode WriteJSON(string fileName)
		{
			JSONNode rootNode = base.WriteJSON(fileName);
			rootNode["text"] = text;
			image.WriteToJSON(rootNode["image"]);
			return rootNode;
		}
	}

	public class SerializationTests : IDisposable
	{
		readonly string _dir = Directory.CreateTempSubdirectory("zalrazo-ser").FullName;
		public void Dispose() { Directory.Delete(_dir, true); }

		NoteFile NewNote() => new NoteFile
		{
			header = new SerializationHeader { version = 1, firstCreation = true, creationAuthor = "ann", lastAuthor = "bob" },
			type = "note", active = true, fileName = "note", text = "héllo",
			image = new SerializedImage { width = 3, height = 2, saveBuffer = true, buffer = new Texture2D(3, 2).EncodeToPNG() },
		};

		[Theory]
		[InlineData("note.json")]
		[InlineData("note.bin")]
		public void SavedFileLoadsBackTheSameContent(string name)
		{
			string path = Path.Combine(_dir, name);
			NoteFile note = NewNote();
			note.Serialize(path);

			NoteFile loaded = BaseFile.Deserialize<NoteFile>(path);
			Assert.Equal(note.GUID, loaded.GUID);
			Assert.False(string.IsNullOrEmpty(loaded.GUID));
			Assert.Equal(("note", true, "note", "héllo"), (loaded.type, loaded.active, loaded.fileName, loaded.text));
			Assert.Equal(("ann", "bob", 1), (loaded.header.creationAuthor, loaded.header.lastAuthor, loaded.header.version));
			Assert.Equal(note.image.buffer, loaded.image.buffer);
			Assert.Equal(nameof(NoteFile), BaseFile.DeserializeBase(path) is NoteFile n ? n.GetType().Name : null);

			loaded.image.CreateTexture();
			Assert.Equal((3, 2), (loaded.image.texture.width, loaded.image.texture.height));
		}

		[Fact]
		public void BinaryFileLoadsAsItsBaseType()
		{
			string path = Path.Combine(_dir, "note.bin");
			NewNote().Serialize(path);
			Assert.IsType<NoteFile>(BaseFile.Deserialize<BaseFile>(path));
		}

		[Fact]
		public void CatchAllValueIsReadOnlyForAFileType()
		{
			var stream = new MemoryStream();
			stream.WriteByte((byte)ObjType.otherType);
			LazyBinaryFormatter.Create().Serialize(stream, NewNote());
			stream.WriteByte((byte)ObjType.otherType);
			LazyBinaryFormatter.Create().Serialize(stream, new ZALRAZO.Unity.FamilyData("id", "name", null));
			stream.Position = 0;
			var reader = new SerializationReader(stream);
			Assert.Equal("héllo", Assert.IsType<NoteFile>(reader.ReadObject()).text);
			Assert.Throws<SerializationException>(() => reader.ReadObject());
		}

		[Fact]
		public void NewerFileVersionIsNotRead()
		{
			string path = Path.Combine(_dir, "future.json");
			NoteFile note = NewNote();
			note.header = new SerializationHeader { version = BaseFile.VERSION + 1 };
			note.Serialize(path);
			Assert.Equal("", BaseFile.Deserialize<NoteFile>(path).GUID);
		}

		[Fact]
		public void ImageByPathReadsTheFileAndVersion1StreamHasNoFlag()
		{
			string png = Path.Combine(_dir, "img.png");
			File.WriteAllBytes(png, new Texture2D(4, 5).EncodeToPNG());
			var image = new SerializedImage { width = 1, height = 1, imagePath = png };
			image.CreateTexture(false);
			Assert.Equal((4, 5), (image.texture.width, image.texture.height));
			Assert.Equal(File.ReadAllBytes(png), image.buffer);

			var stream = new MemoryStream();
			var writer = new SerializationWriter(stream);
			writer.Write(1); writer.Write(4); writer.Write(5); writer.Write(new byte[] { 7, 8 });
			stream.Position = 0;
			SerializedImage old = new SerializationReader(stream).ReadSerializedImage();
			Assert.Equal((4, 5, true), (old.width, old.height, old.saveBuffer));
			Assert.Equal(new byte[] { 7, 8 }, old.buffer);
		}
	}
}
