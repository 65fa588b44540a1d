using System.Reflection;
using UnityEngine;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Audio;
using Xunit;

namespace ZALRAZO.Tests.CoreUnity
{
	/// <summary>
	/// An empty subclass, so the base manager can be added as a component.
	/// </summary>
	public class TestAudioManager : AudioManagerBase { }

	[Collection("PlayerLoop")]
	public class AudioManagerTests
	{
		static AdvancedAudioClip Clip(string name, AudioGroup group, float seconds)
		{
			// Mono at 44100 Hz, so 0.5 seconds is 22050 samples.
			return new AdvancedAudioClip { name = name, audioGroup = group, clip = AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false) };
		}

		[Fact]
		public void PlaysAClipByIdFromItsAudioGroupThenGivesTheSourceBack()
		{
			PlayerLoop.Reset();
			// Each frame advances 0.1 seconds. The finally sets it back to 0 and resets the loop
			// for the next tests.
			PlayerLoop.frameDelta = 0.1f;
			try
			{
				var resources = (AdvancedAudioClipResources)ScriptableObject.CreateInstance(typeof(AdvancedAudioClipResources));
				resources.name = "Ambiance";
				// Both clips are named "door", so only the group part of the id tells them apart.
				AdvancedAudioClip voice = Clip("door", AudioGroup.Voices, 0.5f), sfx = Clip("door", AudioGroup.SFX, 0.3f);
				typeof(AdvancedAudioClipResources).GetField("_data", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(resources, new[] { voice, sfx });
				new GameObject("Pools").AddComponent<ScriptableObjectPool>().items.Add(resources);
				var manager = new GameObject("Audio").AddComponent<TestAudioManager>();
				var target = new GameObject("Target").transform;

				// The id is resources name, then group, then clip name.
				AdvancedAudioClip played = manager.Play("Ambiance/SFX/door", target);

				Assert.Same(sfx, played);
				AudioSource source = played.currentSource;
				Assert.Same(sfx.clip, source.clip);
				// SFX plays at priority 150, and Voices at 5 further below.
				Assert.Equal(150, source.priority);
				Assert.Same(target, source.transform.parent);
				Assert.True(source.isPlaying);
				Assert.Single(manager.audioSourcePool);

				// A one-shot hands its source back to the manager once it has played.
				PlayerLoop.RunFrames(6);
				Assert.False(source.isPlaying);
				Assert.Null(played.currentSource);
				Assert.Same(manager.transform, source.transform.parent);
				Assert.Same(voice, manager.Play("Ambiance/Voices/door", target));
				// The voice gets the pooled source back instead of a new one.
				Assert.Same(source, voice.currentSource);
				Assert.Equal(5, source.priority);
			}
			finally
			{
				PlayerLoop.frameDelta = 0f;
				PlayerLoop.Reset();
			}
		}

		[Fact]
		public void ASourceThatPlayedOnATargetPlaysAtAPositionUnderTheManager()
		{
			PlayerLoop.Reset();
			PlayerLoop.frameDelta = 0.1f;
			try
			{
				ZALRAZO.Unity.XR.NotifyManager.GetOrCreateInstance(true);
				var manager = new GameObject("Audio").AddComponent<ZALRAZO.Unity.XR.AudioManager>();
				// 4410 samples at 44100 Hz is 0.1 seconds, so the three 0.1-second frames below
				// outlast it.
				AudioClip clip = AudioClip.Create("beep", 4410, 1, 44100, false);
				AudioSource source = manager.PlayOneShot(clip, new GameObject("Target").transform);
				PlayerLoop.RunFrames(3);

				// The freed source is reused. It moves under the manager at the given position and
				// no longer follows the old target.
				Assert.Same(source, manager.PlayOneShot(clip, new Vector3(5, 0, 0)));
				Assert.Same(manager.transform, source.transform.parent);
				Assert.Equal(new Vector3(5, 0, 0), source.transform.position);
			}
			finally
			{
				PlayerLoop.frameDelta = 0f;
				PlayerLoop.Reset();
			}
		}
	}
}
