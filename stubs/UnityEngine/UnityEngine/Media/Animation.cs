// Stand-in for Unity's Animator and legacy Animation: parameters and the current state are held; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length;
	}

	public class RuntimeAnimatorController : Object { }

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public bool loop { get; internal set; }
		public float speed { get; internal set; }
		public float speedMultiplier { get; internal set; }
	}

	public class Animator : Behaviour
	{
		Dictionary<int, object> _p = new Dictionary<int, object>();
		Dictionary<int, AnimatorStateInfo> _s = new Dictionary<int, AnimatorStateInfo>();
		int _owner = -1;
		Dictionary<int, object> _params { get { Own(); return _p; } }
		Dictionary<int, AnimatorStateInfo> _states { get { Own(); return _s; } }
		void Own() { if (_owner != GetInstanceID()) { _p = new Dictionary<int, object>(_p); _s = new Dictionary<int, AnimatorStateInfo>(_s); _owner = GetInstanceID(); } }
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;

		public static int StringToHash(string name)
		{
			unchecked { int h = (int)2166136261; foreach (char c in name) h = (h ^ c) * 16777619; return h; }
		}

		T Get<T>(int id) { return _params.TryGetValue(id, out object v) && v is T t ? t : default(T); }
		public void SetBool(string name, bool value) { _params[StringToHash(name)] = value; }
		public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
		public void SetFloat(string name, float value) { _params[StringToHash(name)] = value; }
		public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
		public void SetTrigger(string name) { _params[StringToHash(name)] = true; }

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
		{
			_states[layer < 0 ? 0 : layer] = new AnimatorStateInfo { shortNameHash = stateNameHash, normalizedTime = normalizedTime, speed = 1f, speedMultiplier = 1f };
		}
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return _states.TryGetValue(layerIndex, out var s) ? s : new AnimatorStateInfo { speed = 1f, speedMultiplier = 1f };
		}
		public void Rebind() { _params.Clear(); _states.Clear(); }
	}

	public class Animation : Behaviour
	{
		/// <summary>
		/// Empty here, unlike Unity, which fades the named animation in and the others out over 0.3
		/// seconds.
		/// </summary>
		public void CrossFade(string animation) { }
	}
}
