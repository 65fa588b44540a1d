// A small working replacement for DOTween: the tween list, stepped each frame by a hidden MonoBehaviour's Update.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening {
	public delegate void TweenCallback();
	public delegate void TweenCallback<in T>(T value);
	public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom }
	public enum LoopType { Restart, Yoyo, Incremental }
	public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
	public enum PathType { Linear, CatmullRom, CubicBezier }
	public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }
	public enum ScrambleMode { None, All, Uppercase, Lowercase, Numerals, Custom }
	public enum UpdateType { Normal, Late, Fixed, Manual }

	public static class DOTween {
		public static Ease defaultEaseType = Ease.OutQuad;
		internal static readonly List<Tween> s_Tweens = new List<Tween>();
		static DOTweenComponent s_Driver;

		internal static T Add<T>(T t) where T : Tween {
			s_Tweens.Add(t);
			if (s_Driver == null) {
				GameObject go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				s_Driver = go.AddComponent<DOTweenComponent>();
			}
			return t;
		}

		internal static void Step(float deltaTime, float unscaledDeltaTime) {
			foreach (Tween t in s_Tweens.ToArray()) {
				if (!t.active || !t.playing || t.isSequenced) continue;
				try {
					if (t.target is UnityEngine.Object o && o == null) { t.DoKill(); continue; }
					float d = (t.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * t.timeScale;
					if (t.delayElapsed < t.delay) { t.delayElapsed += d; if (t.delayElapsed < t.delay) continue; d = t.delayElapsed - t.delay; }
					t.position += d;
					t.Render(t.position, true);
					if (t.completed && t.active) { if (t.autoKill) t.DoKill(); else t.playing = false; }
				} catch (Exception ex) {
					Debug.LogWarning("DOTween: a tween's target failed and the tween was killed: " + ex.Message);
					t.DoKill();
				}
			}
		}

		static TweenerCore<T, T, O> Make<T, O>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) where O : struct =>
			Add(new TweenerCore<T, T, O> { getter = getter, setter = setter, endValue = endValue, duration = duration, lerp = lerp });

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
			Make<float, FloatOptions>(getter, setter, endValue, duration, (a, b, x) => a + (b - a) * x);
		public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
			Make<Vector2, VectorOptions>(getter, setter, endValue, duration, (a, b, x) => a + (b - a) * x);
		public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
			Make<Vector3, VectorOptions>(getter, setter, endValue, duration, (a, b, x) => a + (b - a) * x);
		public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
			Make<Color, ColorOptions>(getter, setter, endValue, duration, (a, b, x) => new Color(a.r + (b.r - a.r) * x, a.g + (b.g - a.g) * x, a.b + (b.b - a.b) * x, a.a + (b.a - a.a) * x));
		/// <summary>
		/// Rich text and scramble options are never read, so text is revealed plainly, unlike
		/// DOTween, which skips tags with rich text on and fills the unrevealed part with random
		/// characters when scrambling.
		/// </summary>
		public static TweenerCore<string, string, StringOptions> To(DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration) =>
			Make<string, StringOptions>(getter, setter, endValue, duration, (a, b, x) => {
				a = a ?? ""; b = b ?? "";
				int n = (int)Math.Round(b.Length * Math.Min(1f, Math.Max(0f, x)));
				return b.Substring(0, n) + (n < a.Length ? a.Substring(n) : "");
			});
		internal static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, Func<Vector3, Vector3, float, Vector3> lerp) =>
			Make<Vector3, VectorOptions>(getter, setter, endValue, duration, lerp);

		public static TweenerCore<Quaternion, Quaternion, NoOptions> To(DG.Tweening.CustomPlugins.PureQuaternionPlugin plugin, DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Quaternion endValue, float duration) =>
			Make<Quaternion, NoOptions>(getter, setter, endValue, duration, Quaternion.Slerp);
		public static Sequence Sequence() => Add(new Sequence());

		public static int Kill(object targetOrId, bool complete = false) {
			int n = 0;
			foreach (Tween t in s_Tweens.ToArray())
				if (t.active && !t.isSequenced && (Equals(t.target, targetOrId) || Equals(t.id, targetOrId))) { t.Kill(complete); n++; }
			return n;
		}

		public static int KillAll(bool complete = false) {
			int n = 0;
			foreach (Tween t in s_Tweens.ToArray())
				if (t.active && !t.isSequenced) { t.Kill(complete); n++; }
			return n;
		}

		public static int CompleteAll(bool withCallbacks = false) {
			int n = 0;
			foreach (Tween t in s_Tweens.ToArray())
				if (t.active && !t.isSequenced && !t.completed) { t.Complete(withCallbacks); n++; }
			return n;
		}
	}

	public static class DOVirtual {
		public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) {
			float v = from;
			return DOTween.To(() => v, x => { v = x; onVirtualUpdate?.Invoke(x); }, to, duration);
		}
	}

	sealed class DOTweenComponent : MonoBehaviour {
		void Update() => DOTween.Step(Time.deltaTime, Time.unscaledDeltaTime);
	}
}

namespace DG.Tweening.Core {
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options {
	public struct FloatOptions { public bool snapping; }
	public struct NoOptions { }
	public struct VectorOptions { public bool snapping; }
	public struct ColorOptions { public bool alphaOnly; }
	public struct StringOptions { public bool richTextEnabled; public ScrambleMode scrambleMode; public string scrambleChars; }
}

namespace DG.Tweening.CustomPlugins {
	public class PureQuaternionPlugin { static PureQuaternionPlugin _plug; public static PureQuaternionPlugin Plug() => _plug ?? (_plug = new PureQuaternionPlugin()); }
}
