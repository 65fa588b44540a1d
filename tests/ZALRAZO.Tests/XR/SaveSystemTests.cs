using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using UnityEngine;
using Xunit;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.SaveSystem;

namespace ZALRAZO.Tests.XR
{
	public class SaveSystemTests : IDisposable
	{
		readonly string _dir = Path.Combine(Path.GetTempPath(), "xr-save-" + Guid.NewGuid().ToString("N"));

		public void Dispose() { if (Directory.Exists(_dir)) Directory.Delete(_dir, true); }

		[Fact]
		public void ASaveIsZippedWithItsManifestAndVersionsAndReadBack()
		{
			// Written and zipped as SaveSystemGlobalUI's save does, then read as its load does.
			string content = Directory.CreateDirectory(Path.Combine(_dir, "content")).FullName;
			new SaveSystemManifestFile { title = "Atelier", user = "Jean", activity = "Soudure", sceneName = "Main", sceneBuildIndex = 2, date = new DateTime(2026, 12, 13) }
				.Serialize(Path.Combine(content, "manifest.json"));
			VersionsSaveFile versions = new VersionsSaveFile();
			versions.AddVersion(3, typeof(ReplayTransform));
			versions.Serialize(Path.Combine(content, "00_versions.json"));
			string save = Path.Combine(_dir, "save.dat");
			ZipFile.CreateFromDirectory(content, save);

			string extracted = Path.Combine(_dir, "extracted");
			using (ZipArchive archive = ZipFile.OpenRead(save)) archive.ExtractToDirectory(extracted);
			SaveSystemManifestFile manifest = BaseFile.DeserializeBase(Path.Combine(extracted, "manifest.json")) as SaveSystemManifestFile;
			typeof(VersionsSaveFile).GetMethod("Load", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { Path.Combine(extracted, "00_versions.json") });

			Assert.Equal("Atelier", manifest.title);
			Assert.Equal("Soudure", manifest.activity);
			Assert.Equal(2, manifest.sceneBuildIndex);
			Assert.Equal(new DateTime(2026, 12, 13), manifest.date);
			Assert.True(VersionsSaveFile.TryGetVersion(typeof(ReplayTransform), out int version));
			Assert.Equal(3, version);
		}

		[Fact]
		public void ALoadThatNoComponentAnswersEndsAndClosesThePanel()
		{
			GameObject panel = new GameObject("SaveSystem");
			panel.SetActive(false); // Awake needs the panel's screenshot camera
			SaveSystemGlobalUI ui = panel.AddComponent<SaveSystemGlobalUI>();
			ui.Show(false);
			IEnumerator loading = (IEnumerator)typeof(SaveSystemGlobalUI).GetMethod("LoadingCoroutine", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ui, new object[] { new object[0] });

			Assert.False(loading.MoveNext());
			Assert.False(ui.visible);
		}

		class Waypoints { public Vector3[] points = { new Vector3(1, 2, 3), new Vector3(4, 5, 6) }; }

		[Fact]
		public void AnArrayFieldIsSavedLikeAList()
		{
			JSONNode node = new JSONClass();

			SaveSystemHelper.SaveObjectToJSON(new Waypoints(), node);

			Assert.Equal(2, node["points"].count);
			Assert.Equal(new Vector3(4, 5, 6), node["points"][1].ReadVector3());
		}

		class Stock { public System.Collections.Generic.Dictionary<string, int> counts = new System.Collections.Generic.Dictionary<string, int> { { "Soudure", 3 } }; }

		[Fact]
		public void ADictionaryFieldIsSavedAsKeyValueEntries()
		{
			JSONNode node = new JSONClass();

			SaveSystemHelper.SaveObjectToJSON(new Stock(), node);

			Assert.Equal("Soudure", node["counts"][0]["key"].value);
			Assert.Equal(3, node["counts"][0]["value"].AsInt);
		}

		[Fact]
		public void AClassManifestKeepsItsCreationDateWhenSavedAgain()
		{
			string file = Path.Combine(_dir, "gr_bts a", "classManifest.json");
			new ClassManifest.Data { normalizedClassroom = ClassManifest.Data.NormalizedClassroom.BTS, classLabel = "A", date = "2025/09/01", time = "08:30" }.Save(file);
			ClassManifest.Data loaded = new ClassManifest.Data();
			Assert.True(loaded.Load(file));

			loaded.Save();
			ClassManifest.Data reread = new ClassManifest.Data();
			reread.Load(file);

			Assert.Equal("2025/09/01", reread.date);
			Assert.Equal("08:30", reread.time);
		}

		[Fact]
		public void AnApplicationManifestMadeInCodeIsSavedWithoutDownloadLinks()
		{
			string file = Path.Combine(_dir, "manifest.json");
			Manifest.Data data = new Manifest.Data { applicationName = "Demo", applicationVersion = "1.0" };

			Assert.True(data.Save(file));
			Manifest.Data loaded = new Manifest.Data();
			Assert.True(loaded.Load(file));
			Assert.Equal("Demo", loaded.applicationName);
		}
	}
}
