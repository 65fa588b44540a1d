using System;
using UnityEngine;
using Xunit;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.XR;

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
	}
}
