// Stand-in for Unity's AudioSource, AudioClip and AudioListener: no sound is output; a source plays until Stop or until its clip's length has elapsed by Time.time.
using System;

namespace UnityEngine
{
	public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public sealed class AudioClip : Object
	{
		float[] _data = new float[0];
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };
		}
		public bool GetData(float[] data, int offsetSamples) { Array.Copy(_data, offsetSamples * channels, data, 0, Math.Min(data.Length, Math.Max(0, _data.Length - offsetSamples * channels))); return true; }
		public bool SetData(float[] data, int offsetSamples) { Array.Copy(data, 0, _data, offsetSamples * channels, Math.Min(data.Length, Math.Max(0, _data.Length - offsetSamples * channels))); return true; }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public int priority = 128;
		public float spatialBlend;
		public bool spatialize;
		public bool spatializePostEffects;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public float dopplerLevel = 1f;
		public AudioRolloffMode rolloffMode;
		public Audio.AudioMixerGroup outputAudioMixerGroup;

		AudioClip _clip;
		bool _playing, _paused;
		float _start, _offset, _oneShotEnd = float.MinValue;

		public AudioClip clip { get { return _clip; } set { if (_clip != value) { _clip = value; _playing = false; _offset = 0f; } } }

		float rate { get { return Mathf.Max(Mathf.Abs(pitch), 0.0001f); } }
		float elapsed { get { return _paused ? _offset : _offset + (Time.time - _start) * rate; } }
		bool clipPlaying { get { return _playing && _clip != null && (loop || elapsed < _clip.length); } }

		public bool isPlaying { get { return !_paused && (clipPlaying || Time.time < _oneShotEnd); } }
		public float time
		{
			get { if (!clipPlaying) return _paused ? _offset : 0f; float e = elapsed; return _clip.length > 0f ? e % _clip.length : 0f; }
			set { _offset = value; _start = Time.time; }
		}

		public void Play() { _playing = _clip != null; _paused = false; _offset = 0f; _start = Time.time; }
		public void PlayDelayed(float delay) { Play(); _start = Time.time + delay; }
		/// <summary>
		/// volumeScale is ignored here, unlike Unity, which scales the one-shot's volume by it.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			if (clip != null) _oneShotEnd = Mathf.Max(_oneShotEnd, Time.time + clip.length / rate);
		}
		public void Stop() { _playing = _paused = false; _offset = 0f; _oneShotEnd = float.MinValue; }
		public void Pause() { if (isPlaying) { _offset = elapsed; _paused = true; } }
		public void UnPause() { if (_paused) { _paused = false; _start = Time.time; } }
	}
}
