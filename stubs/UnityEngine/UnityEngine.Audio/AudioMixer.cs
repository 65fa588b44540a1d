// Stand-in for Unity's audio mixer: exposed parameters are held in a dictionary; groups and snapshots are made on first look-up.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> _params = new Dictionary<string, float>();
		readonly Dictionary<string, AudioMixerGroup> _groups = new Dictionary<string, AudioMixerGroup>();
		readonly Dictionary<string, AudioMixerSnapshot> _snapshots = new Dictionary<string, AudioMixerSnapshot>();

		/// <summary>
		/// Any name is accepted and stored and gives true, whereas Unity gives false for a
		/// parameter that is not exposed.
		/// </summary>
		public bool SetFloat(string name, float value) { _params[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return _params.TryGetValue(name, out value); }

		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			if (!_groups.TryGetValue(subPath, out var g)) _groups[subPath] = g = new AudioMixerGroup { name = subPath, audioMixer = this };
			return new[] { g };
		}
		public AudioMixerSnapshot FindSnapshot(string name)
		{
			if (!_snapshots.TryGetValue(name, out var s)) _snapshots[name] = s = new AudioMixerSnapshot { name = name, audioMixer = this };
			return s;
		}
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; internal set; }
	}

	public class AudioMixerSnapshot : Object
	{
		public AudioMixer audioMixer { get; internal set; }
		public void TransitionTo(float timeToReach) { }
	}
}
