using System;
using System.Linq;
using UnityEngine;
using Xunit;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.SaveSystem;

namespace ZALRAZO.Tests.XR
{
	[Collection("PlayerLoop")]
	public class ReplayAndSettingsTests : IDisposable
	{
		public ReplayAndSettingsTests() { PlayerLoop.Reset(); }
		public void Dispose() { PlayerLoop.Reset(); }

		[Fact]
		public void ReplayTransformRecordsAPoseAndPlaysItBack()
		{
			GameObject box = new GameObject("Box");
			ReplayTransform replay = box.AddComponent<ReplayTransform>();
			box.transform.SetPositionAndRotation(new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0));
			box.transform.localScale = new Vector3(2, 2, 2);

			JSONNode recorded = JSONNode.Parse(replay.SaveToJSON().ToString());
			box.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
			box.transform.localScale = Vector3.one;
			replay.LoadFromJSON(recorded);

			Assert.Equal(new Vector3(1, 2, 3), box.transform.position);
			Assert.Equal(90f, box.transform.eulerAngles.y, 3);
			Assert.Equal(new Vector3(2, 2, 2), box.transform.localScale);
		}

		[Fact]
		public void ReplayTransformsRegisterWithTheReplayManagerAndAreSaved()
		{
			NotifyManager.GetOrCreateInstance(true);
			ReplayManager manager = ReplayManager.GetOrCreateInstance();
			ReplayTransform crate = new GameObject("Crate").AddComponent<ReplayTransform>();
			ReplayTransform barrel = new GameObject("Barrel").AddComponent<ReplayTransform>();
			crate.StartCoroutine(crate.AsyncInit());
			barrel.StartCoroutine(barrel.AsyncInit());
			PlayerLoop.RunFrames(2);
			manager.Register(crate); // a second registration is only logged

			object[] saved = NotifyManager.SendMessageWithResult(crate, Message.SAVE_SYSTEM_SAVE);

			Assert.True(manager.IsRegistered(crate) && manager.IsRegistered(barrel));
			Assert.Same(barrel, manager.GetReplayComponent(barrel.replayId));
			var file = (ReplayManagerSaveFile)((SaveSystemBaseFile)saved[0]).baseFile;
			Assert.Equal(new[] { barrel.replayId, crate.replayId }.OrderBy(id => id), file.replayablesToSave.Keys.OrderBy(id => id));
		}

		class UnsavableReplay : ReplayTransform
		{
			public override JSONNode SaveToJSON() => throw new InvalidOperationException("no state to save");
		}

		[Fact]
		public void AReplayableThatFailsToSaveDoesNotStopTheOthers()
		{
			NotifyManager.GetOrCreateInstance(true);
			ReplayManager.GetOrCreateInstance();
			UnsavableReplay broken = new GameObject("Broken").AddComponent<UnsavableReplay>();
			ReplayTransform crate = new GameObject("Crate").AddComponent<ReplayTransform>();
			broken.StartCoroutine(broken.AsyncInit());
			crate.StartCoroutine(crate.AsyncInit());
			PlayerLoop.RunFrames(2);

			object[] saved = NotifyManager.SendMessageWithResult(crate, Message.SAVE_SYSTEM_SAVE);

			var file = (ReplayManagerSaveFile)((SaveSystemBaseFile)saved[0]).baseFile;
			Assert.Equal(new[] { crate.replayId }, file.replayablesToSave.Keys);
		}

		[Fact]
		public void ReplayDataPairsAFrameWithTheNextWhenTicksStartAboveZero()
		{
			ReplayData<int> data = new ReplayData<int>();
			data.SaveFrame(10, 0, 1);
			data.SaveFrame(11, 0, 2);
			data.SaveFrame(12, 0, 3);

			Assert.True(data.LoadFrame(10, 0));
			Assert.Equal((1, 2), (data.fd1, data.fd2));
		}

		[Fact]
		public void GlobalAudioSettingsAreSavedAndReadBack()
		{
			float kept = GlobalAudioSettings.musicVolume;
			try
			{
				GlobalAudioSettings.musicVolume = 0.25f;
				JSONNode saved = JSONNode.Parse(JSONSettings.SaveToJSON(null, typeof(GlobalAudioSettings), true).ToString());
				GlobalAudioSettings.musicVolume = 1f;

				JSONSettings.LoadFromJSON(saved, typeof(GlobalAudioSettings));

				Assert.Equal(0.25f, GlobalAudioSettings.musicVolume);
			}
			finally { GlobalAudioSettings.musicVolume = kept; }
		}

		static class ListSettings
		{
			public static System.Collections.Generic.List<string> names { get; set; } = new System.Collections.Generic.List<string> { "Atelier" };
			public static int[] sizes { get; set; } = new int[2];
		}

		[Fact]
		public void SettingsListsAreReplacedAndNumberArraysFilledOnLoad()
		{
			JSONNode saved = JSONNode.Parse("{\"names\": {\"values\": [{\"value\": \"Soudure\"}, {\"value\": \"Peinture\"}]}, \"sizes\": {\"values\": [{\"value\": \"3\"}, {\"value\": \"5\"}]}}");

			JSONSettings.LoadFromJSON(saved, typeof(ListSettings));

			Assert.Equal(new[] { "Soudure", "Peinture" }, ListSettings.names);
			Assert.Equal(new[] { 3, 5 }, ListSettings.sizes);
		}

		class InstanceSettings
		{
			public System.Collections.Generic.List<string> names { get; set; } = new System.Collections.Generic.List<string> { "Atelier" };
		}

		[Fact]
		public void AnInstancesListIsSavedFromThatInstance()
		{
			JSONNode saved = JSONSettings.SaveToJSON(new InstanceSettings(), typeof(InstanceSettings), true);

			Assert.Equal("Atelier", saved["names"]["values"][0]["value"].value);
		}

		[Fact]
		public void AHiddenNavigationMarkIsNotSaved()
		{
			NavigationMark mark = PlayerLoop.CreateSceneObject(typeof(NavigationMark)).GetComponent<NavigationMark>();
			Assert.NotNull(mark.SaveToJSON());

			mark.Hide();

			Assert.Null(mark.SaveToJSON());
		}

		[Fact]
		public void SessionIDsOfMonthsWithoutADotGiveTheirDate()
		{
			Assert.True(XREnvironment.GetSessionIDDateTime("2024 mars05mar. 14h07 09s", out DateTime march));
			Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), march);
			Assert.True(XREnvironment.GetSessionIDDateTime("2024 janv.05ven. 14h03 07s", out DateTime january));
			Assert.Equal(new DateTime(2024, 1, 5, 14, 3, 7), january);
		}

		[Fact]
		public void TheSavedHeadsetIsSelectedByItsOptionWhenEntriesWereSkipped()
		{
			int kept = XREnvironment.loadedSettings.headsetType;
			try
			{
				XRPlayerTests.Set(NotifyManager.GetOrCreateInstance(true), "_activeUser", new GameObject("User", typeof(OpenXRUser), typeof(OpenXRInputs)).GetComponent<OpenXRUser>());
				var headsets = ScriptableObject.CreateInstance(typeof(ZALRAZO.Core.Unity.GenericScriptableData));
				XRPlayerTests.Set(headsets, "_data", new[] { "HTCVive", "Cosmos", "Quest2", "Quest3", "Pico4" }.Select(key =>
				{
					var entry = new ZALRAZO.Core.Unity.GenericScriptableData.KeyedData();
					XRPlayerTests.Set(entry, "_key", key);
					XRPlayerTests.Set(entry, "_value", key + " headset");
					return entry;
				}).ToArray());
				var dropdown = new GameObject("Headsets", typeof(TMPro.TMP_Dropdown), typeof(ZALRAZO.Unity.TextMeshProDropdown_Wrapper)).GetComponent<ZALRAZO.Unity.TextMeshProDropdown_Wrapper>();
				dropdown.AddOptions(new System.Collections.Generic.List<string> { "Quest2 headset", "Quest3 headset", "Pico4 headset" });
				var view = new GameObject("OpenXR").AddComponent<UISettingsPanelOpenXRView>();
				XRPlayerTests.Set(view, "_headsetTypes", dropdown);
				XRPlayerTests.Set(view, "_headsetsScriptableObject", headsets);
				XREnvironment.loadedSettings.headsetType = (int)UserBase.ControllerType.Quest3;

				view.Refresh();

				Assert.Equal(1, dropdown.value);
			}
			finally { XREnvironment.loadedSettings.headsetType = kept; }
		}
	}
}
