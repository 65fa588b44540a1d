// Stand-in for Unity's UnityEngine.Playables namespace: the scripts only import it.
namespace UnityEngine.Playables
{
	public enum PlayState { Paused, Playing }
}
