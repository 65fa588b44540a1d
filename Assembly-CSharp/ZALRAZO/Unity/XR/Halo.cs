/*
 * Pulses a halo marker by tweening its material color's alpha with DOTween between two bounds, and
 * fades it out or back in as the inherited range checks change. CreateHalo instantiates a pooled
 * prefab, copies color and timing into it, then calls Init to set up the material. Each DoUpdate
 * advances fade and blink tweens first, then pushes color changes, then chooses the next fade
 * state.
 */
using DG.Tweening;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public class Halo : NavigationMarkFinalTargetObject
	{
		[SerializeField, UnityEngine.Range(.05f, 5f), Tooltip("The blink time of the halo")]
		private float _blinkTime = 0.5f;

		[SerializeField, Tooltip("Transparency percentage bounds allowed for the halo")]
		Range _blinkRange;

		[System.Serializable]
		public class Range
		{
			public float min;
			public float max;
		}

		[SerializeField, Required]
		private Texture2D _fadeTexture;
		public Texture2D fadeTexture => _fadeTexture;

		private Material _outlineMat;
		private const string __COLOR_TEXT = "_Color";

		private BlinkState _blinkState = BlinkState.Min;

		public enum BlinkState
		{
			Pause,
			Min,
			MinToMax,
			Max,
			MaxToMin
		}

		private Color _lastColor;
		private bool _colorChanged;

		/// <summary>
		/// Returns null when the pool yields no "Halo" object; the pooled object is only a template
		/// for Instantiate.
		/// </summary>
		public static Halo CreateHalo(Vector3 position, Color color, float blinkTime = 0.5f, float minBlinkRange = 0.1f, float maxBlinkRange = 0.5f)
		{
			Halo halo = null;
			GameObject go = Pool<GameObject>.Get("Halo", typeof(PrefabPool));

			if (!go.IsComponentDestroyed())
			{
				halo = Instantiate(go, position, Quaternion.identity).GetComponent<Halo>();
				DynamicParent.SetParent(halo.transform, "Halo");
				
				halo.color = color;
				halo._blinkTime = blinkTime;
				halo._blinkRange.min = minBlinkRange;
				halo._blinkRange.max = maxBlinkRange;
				halo.Init();
			}

			return halo;
		}

		protected override void Init()
		{
			if (!base.asyncInitDone)
			{
				// Renderer.material gives this halo its own material instance, so its color tweens
				// do not touch other halos.
				_outlineMat = GetComponent<Renderer>().material;

				_outlineMat.SetTexture("_Textures", Texture2DArrayGenerator.Generate(new []{_fadeTexture}));

				_outlineMat.SetColor(__COLOR_TEXT, color);
				_lastColor = color;
			}
		}

		internal override void DoUpdate()
		{
			if (active && asyncInitDone)
			{
				bool tooFar = isTooFar;
				bool minDist = minDistanceReached;

				// Tweens run before the fade state is updated below, so a FadeIn or FadeOut set
				// here starts on the next call.
				UpdateHalo(minDist || tooFar);

				if (_lastColor != color)
				{
					_lastColor = color;
					_colorChanged = true;
				}

				//Change Values
				if (_colorChanged)
				{
					SetColor(color);
					_colorChanged = false;
				}

				//Fade logic
				if ((minDist || tooFar))
				{
					// Out of range, a visible or fading-out halo is sent to FadeOut, while an
					// invisible one has its alpha forced to zero on every call.
					if (fadeState is FadeState.Visible or FadeState.FadeOut)
					{
						fadeState = FadeState.FadeOut;
					}
					else if (fadeState == FadeState.Invisible)
					{
						_outlineMat.color = _outlineMat.color.Alpha(0);
					}
				}
				else
				{
					if (fadeState == FadeState.Invisible)
					{
						fadeState = FadeState.FadeIn;
					}
				}
			}
		}

		private void UpdateHalo(bool outOfRange)
		{
			switch (fadeState)
			{
				case FadeState.FadeIn or FadeState.FadeOut:
					// Starting a fade kills running material tweens and pauses blinking; only the
					// fade-in completion resumes blinking from Min.
					_outlineMat.DOKill();
					_blinkState = BlinkState.Pause;
					break;
			}

			switch (fadeState)
			{
				case FadeState.FadeIn:
					fadeState = FadeState.FadingIn;
					// Fade-in reaches alpha 0.5 in half the blink time, 0.25 s for the default
					// 0.5; fade-out to zero takes the full blink time.
					_outlineMat.DOColor(new Color(color.r, color.g, color.b, 0.5f), __COLOR_TEXT, _blinkTime / 2f).OnComplete(() =>
					{
						fadeState = FadeState.Visible;
						_blinkState = BlinkState.Min;
					});
					break;
				case FadeState.FadeOut:
					fadeState = FadeState.FadingOut;
					_outlineMat.DOColor(new Color(color.r, color.g, color.b, 0), __COLOR_TEXT, _blinkTime).OnComplete(() => { fadeState = FadeState.Invisible; });
					break;
			}

			if (!outOfRange)
			{
				// Only the resting Min and Max states start a tween; the others wait for its
				// OnComplete, so with 0.5 s and bounds 0.1–0.5 one cycle rises to alpha 0.5 and
				// falls to 0.1.
				switch (_blinkState)
				{
					case BlinkState.Min:
						_blinkState = BlinkState.MinToMax;
						_outlineMat.DOColor(new Color(color.r, color.g, color.b, _blinkRange.max), __COLOR_TEXT, _blinkTime).OnComplete(() => { _blinkState = BlinkState.Max; });
						break;
					case BlinkState.Max:
						_blinkState = BlinkState.MaxToMin;
						_outlineMat.DOColor(new Color(color.r, color.g, color.b, _blinkRange.min), __COLOR_TEXT, _blinkTime).OnComplete(() => { _blinkState = BlinkState.Min; });
						break;
				}
			}
		}
	}
}
