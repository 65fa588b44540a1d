// A small working replacement for DOTween: settings, control and shortcut extension methods.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
	public static class TweenSettingsExtensions {
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
		public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
		/// <summary>
		/// LoopType.Incremental plays like Restart here, unlike DOTween, which offsets each loop by
		/// the start-to-end change.
		/// </summary>
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
		/// <summary>
		/// The update type is ignored and every tween steps in Update, unlike DOTween, which runs
		/// Late, Fixed and Manual tweens in their own loops.
		/// </summary>
		public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
		public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
		public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
		public static Tweener SetOptions(this TweenerCore<string, string, StringOptions> t, bool richTextEnabled, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null) {
			t.plugOptions = new StringOptions { richTextEnabled = richTextEnabled, scrambleMode = scrambleMode, scrambleChars = scrambleChars };
			return t;
		}
	}

	public static class TweenExtensions {
		public static void Kill(this Tween t, bool complete = false) {
			if (t == null || !t.active || t.isSequenced) return;
			if (complete) t.Complete(true);
			t.DoKill();
		}

		public static void Complete(this Tween t, bool withCallbacks = false) {
			if (t == null || !t.active || t.isSequenced || t.loops < 0) return;
			bool was = t.completed;
			t.delayElapsed = t.delay;
			t.position = t.FullDuration;
			t.Render(t.position, withCallbacks);
			if (!withCallbacks && !was) t.onComplete?.Invoke();
			if (t.autoKill) t.DoKill(); else t.playing = false;
		}
	}

	public static class ShortcutExtensions {
		static T On<T>(this T t, object target) where T : Tween { t.target = target; return t; }
		static float Wrap(float a) { a %= 360f; return a > 180f ? a - 360f : a < -180f ? a + 360f : a; }
		static Vector3 Wrap(Vector3 d) => new Vector3(Wrap(d.x), Wrap(d.y), Wrap(d.z));

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) => target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
			DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration).On(target);
		/// <summary>
		/// Snapping is ignored, unlike DOTween, which rounds the values to whole numbers when it is
		/// on.
		/// </summary>
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
			DOTween.To(() => target.localPosition, x => target.localPosition = x, endValue, duration).On(target);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
			DOTween.To(() => target.position, x => target.position = x, endValue, duration).On(target);
		/// <summary>
		/// WorldAxisAdd and LocalAxisAdd act as Fast here, unlike DOTween, which adds the rotation
		/// to the current one around the world or local axes.
		/// </summary>
		public static TweenerCore<Vector3, Vector3, VectorOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
			DOTween.To(() => target.eulerAngles, x => target.eulerAngles = x, endValue, duration,
				(a, b, x) => a + (mode == RotateMode.FastBeyond360 ? b - a : Wrap(b - a)) * x).On(target);
		/// <summary>
		/// The path type, mode and resolution are ignored, so curved paths run straight between
		/// waypoints, unlike DOTween, which curves them and paces by length.
		/// </summary>
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10) =>
			DOTween.To(() => target.position, x => target.position = x, path[path.Length - 1], duration, (a, b, x) => PathPoint(a, path, x)).On(target);
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10) =>
			DOTween.To(() => target.localPosition, x => target.localPosition = x, path[path.Length - 1], duration, (a, b, x) => PathPoint(a, path, x)).On(target);
		static Vector3 PathPoint(Vector3 start, Vector3[] path, float x) {
			// Piecewise linear through the waypoints, equal time per segment.
			float f = Mathf.Clamp01(x) * path.Length; int i = Mathf.Min((int)f, path.Length - 1);
			return Vector3.Lerp(i == 0 ? start : path[i - 1], path[i], f - i);
		}
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
			DOTween.To(() => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration,
				(a, b, x) => a + (mode == RotateMode.FastBeyond360 ? b - a : Wrap(b - a)) * x).On(target);
		public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true) {
			System.Random r = new System.Random();
			Vector3 dir = new Vector3((float)r.NextDouble() * 2f - 1f, (float)r.NextDouble() * 2f - 1f, (float)r.NextDouble() * 2f - 1f);
			return DOTween.To(() => target.localScale, x => target.localScale = x, Vector3.zero, duration,
				(a, b, x) => x >= 1f ? a : a + dir * (strength * Mathf.Sin(x * vibrato * Mathf.PI) * (fadeOut ? 1f - x : 1f))).SetEase(Ease.Linear).On(target);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
			DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration).On(target);
		public static TweenerCore<float, float, FloatOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
			DOTween.To(() => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration).On(target);
		public static TweenerCore<float, float, FloatOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
			DOTween.To(() => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration).On(target);
		public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
			DOTween.To(() => target.sizeDelta, x => target.sizeDelta = x, endValue, duration).On(target);

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration) =>
			DOTween.To(() => target.color, x => target.color = x, endValue, duration).On(target);
		public static TweenerCore<float, float, FloatOptions> DOFade(this Graphic target, float endValue, float duration) =>
			DOTween.To(() => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration).On(target);
		public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
			DOTween.To(() => target.alpha, a => target.alpha = a, endValue, duration).On(target);
		public static TweenerCore<float, float, FloatOptions> DOFade(this Material target, float endValue, float duration) =>
			DOTween.To(() => target.color.a, x => { var c = target.color; c.a = x; target.color = c; }, endValue, duration).On(target);
		public static TweenerCore<float, float, FloatOptions> DOTimeScale(this Tween target, float endValue, float duration) =>
			DOTween.To(() => target.timeScale, x => target.timeScale = x, endValue, duration).SetTarget(target);
		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, string property, float duration) =>
			DOTween.To(() => target.GetColor(property), x => target.SetColor(property, x), endValue, duration).On(target);

		public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
		public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);
	}
}
