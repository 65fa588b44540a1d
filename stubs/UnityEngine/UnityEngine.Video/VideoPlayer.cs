// Stand-in for Unity's VideoPlayer: holds url, target and play state; no video is decoded, so length stays 0.
namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		public string url;
		public RenderTexture targetTexture;
		public double time;
		public bool isPlaying { get; private set; }
		public bool isPaused { get; private set; }
		public double length { get { return 0d; } }

		public void Play() { isPlaying = true; isPaused = false; }
		public void Pause() { if (isPlaying) { isPlaying = false; isPaused = true; } }
		public void Stop() { isPlaying = isPaused = false; time = 0d; }
	}
}
