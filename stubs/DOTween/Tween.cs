// A small working replacement for DOTween: tweens, tweeners and sequences, rendered at a time position.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening {
	public abstract class Tween {
		public object id, target;
		public float timeScale = 1f;
		internal TweenCallback onStart, onUpdate, onComplete, onKill;
		internal float duration, delay, position, delayElapsed;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease;
		internal bool isIndependentUpdate, autoKill = true, playing = true, started, completed, isSequenced;
		public bool active { get; internal set; } = true;
		internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

		internal virtual void Startup() { }
		internal abstract void Apply(float local, int loop, bool callbacks);

		internal void Render(float pos, bool callbacks) {
			if (!started) { started = true; Startup(); if (callbacks) onStart?.Invoke(); }
			bool end = loops >= 0 && pos >= FullDuration;
			int loop = end ? Math.Max(0, loops - 1) : duration > 0 ? (int)(pos / duration) : 0;
			float local = end ? duration : duration > 0 ? pos - loop * duration : 0f;
			if (loopType == LoopType.Yoyo && loop % 2 == 1) local = duration - local;
			Apply(local, loop, callbacks);
			if (callbacks) onUpdate?.Invoke();
			if (end && !completed) { completed = true; if (callbacks) onComplete?.Invoke(); }
		}

		internal virtual void DoKill() {
			if (!active) return;
			active = playing = false;
			DOTween.s_Tweens.Remove(this);
			onKill?.Invoke();
		}
	}

	public abstract class Tweener : Tween {
		internal Tweener() { ease = DOTween.defaultEaseType; }
	}

	public sealed class Sequence : Tween {
		readonly List<KeyValuePair<float, Tween>> _items = new List<KeyValuePair<float, Tween>>();
		float _lastAt;
		int _loop;
		internal Sequence() { ease = Ease.Linear; }

		public Sequence Append(Tween t) => Insert(duration, t);
		public Sequence AppendInterval(float interval) { duration += interval; return this; }
		public Sequence Join(Tween t) => Insert(_lastAt, t);
		public Sequence Insert(float atPosition, Tween t) {
			t.isSequenced = true;
			DOTween.s_Tweens.Remove(t);
			_lastAt = atPosition;
			_items.Add(new KeyValuePair<float, Tween>(atPosition + t.delay, t));
			duration = Math.Max(duration, atPosition + t.delay + t.FullDuration);
			return this;
		}
		public Sequence PrependInterval(float interval) {
			for (int i = 0; i < _items.Count; i++) _items[i] = new KeyValuePair<float, Tween>(_items[i].Key + interval, _items[i].Value);
			duration += interval;
			_lastAt += interval;
			return this;
		}

		internal override void Apply(float local, int loop, bool callbacks) {
			if (loop != _loop) {
				_loop = loop;
				for (int i = _items.Count - 1; i >= 0; i--) if (_items[i].Value.started) { _items[i].Value.Render(0f, false); _items[i].Value.completed = false; }
			}
			float t = ease == Ease.Linear || duration <= 0 ? local : duration * EaseManager.Evaluate(ease, local / duration);
			foreach (KeyValuePair<float, Tween> it in _items.ToArray())
				if (active && t >= it.Key) it.Value.Render(Math.Min(t - it.Key, it.Value.FullDuration), callbacks);
		}

		internal override void DoKill() {
			foreach (KeyValuePair<float, Tween> it in _items) it.Value.active = false;
			base.DoKill();
		}
	}

	public static class EaseManager {
		public static float Evaluate(Ease ease, float t) {
			if (ease == Ease.Linear) return t;
			// Flash eases fall back to OutQuad here, unlike DOTween, which gives them their own
			// curves.
			if (ease < Ease.InSine || ease > Ease.InOutBounce) ease = Ease.OutQuad;
			int kind = ((int)ease - 2) / 3, mode = ((int)ease - 2) % 3;
			return mode == 0 ? In(kind, t) : mode == 1 ? 1f - In(kind, 1f - t) : t < 0.5f ? In(kind, 2f * t) / 2f : 1f - In(kind, 2f - 2f * t) / 2f;
		}

		static float In(int kind, float t) {
			switch (kind) {
				case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case 5: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * t - 10);
				case 6: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
				case 7: return t <= 0f || t >= 1f ? t : -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * (2 * Math.PI / 3)));
				case 8: return 2.70158f * t * t * t - 1.70158f * t * t;
				case 9: return 1f - OutBounce(1f - t);
				default: return (float)Math.Pow(t, kind + 1);
			}
		}

		static float OutBounce(float t) {
			const float n = 7.5625f, d = 2.75f;
			if (t < 1f / d) return n * t * t;
			if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
			if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
			t -= 2.625f / d;
			return n * t * t + 0.984375f;
		}
	}
}

namespace DG.Tweening.Core {
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct {
		public T2 startValue, endValue;
		public DOGetter<T1> getter;
		public DOSetter<T1> setter;
		public TPlugOptions plugOptions;
		internal Func<T2, T2, float, T2> lerp;

		internal override void Startup() { startValue = (T2)(object)getter(); }
		internal override void Apply(float local, int loop, bool callbacks) {
			float e = duration > 0 ? EaseManager.Evaluate(ease, local / duration) : 1f;
			setter((T1)(object)lerp(startValue, endValue, e));
		}
	}
}
