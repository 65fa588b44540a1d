// Stand-in for Unity's download handlers: keep the received bytes; an audio clip gets its length from a WAV header (blank samples), else one second.
using System;
using System.Text;

namespace UnityEngine.Networking {
	public abstract class DownloadHandler : IDisposable {
		public byte[] data { get; private set; }
		public string text => data == null ? null : Encoding.UTF8.GetString(data);
		public bool isDone => data != null;
		internal virtual void Receive(byte[] bytes, string url) { data = bytes; }
		public virtual void Dispose() { }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler { }

	public sealed class DownloadHandlerAudioClip : DownloadHandler {
		readonly AudioType _type;
		AudioClip _clip;
		public DownloadHandlerAudioClip(string url, AudioType audioType) { _type = audioType; }

		public AudioClip audioClip {
			get {
				if (_clip != null || data == null) return _clip;
				byte[] d = data;
				int channels = 1, rate = 44100, bits = 16, samples = rate;
				if (_type == AudioType.WAV && d.Length > 12 && Encoding.ASCII.GetString(d, 0, 4) == "RIFF")
					for (int i = 12; i + 8 <= d.Length; i += 8 + BitConverter.ToInt32(d, i + 4) + (BitConverter.ToInt32(d, i + 4) & 1)) {
						string id = Encoding.ASCII.GetString(d, i, 4);
						if (id == "fmt ") { channels = BitConverter.ToInt16(d, i + 10); rate = BitConverter.ToInt32(d, i + 12); bits = BitConverter.ToInt16(d, i + 22); }
						else if (id == "data") { samples = BitConverter.ToInt32(d, i + 4) / Math.Max(1, channels * bits / 8); break; }
					}
				return _clip = AudioClip.Create("", samples, Math.Max(1, channels), rate, false);
			}
		}

		/// <summary>
		/// A request with another handler type gives null here, where Unity throws.
		/// </summary>
		public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
	}
}
