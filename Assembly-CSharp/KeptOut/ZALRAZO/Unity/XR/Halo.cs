/*
 * Drives a halo whose material alpha pulses between _blinkRange.min and _blinkRange.max through
 * DOTween tweens. The halo fades out when the active user's foot position comes within
 * _distanceToHide or, if _minDistanceShow is positive, moves beyond it, and fades back in
 * otherwise. Scene instances register with AsyncInitializerManager in Awake and set up their
 * material in AsyncInit, while instances built by CreateHalo are set up at once. DoUpdate does the
 * per-frame work; Update calls it unless _useUpdateToRefresh is off, in which case the owner must
 * call it. Fade requests and blink phases are small state machines that tween completion callbacks
 * advance.
 */
using ZALRAZO.Unity.Validator;
using DG.Tweening;
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public class Halo : MonoBehaviour, IActivable, IGameObject, IAsyncInitable
	{
		#region CONSTANTS
		private const string __COLOR_TEXT = "_Color";
		#endregion

		#region NESTED TYPES
		/// <summary>
		/// Blink phases: only Min and Max start a tween, the transitional phases wait for its
		/// callback, and Pause starts nothing until a fade-in completes.
		/// </summary>
		public enum BlinkState
		{
			Pause,
			Min,
			MinToMax,
			Max,
			MaxToMin
		}

		/// <summary>
		/// FadeIn and FadeOut are requests that UpdateHalo turns into a running tween; FadingIn and
		/// FadingOut last until that tween completes.
		/// </summary>
		public enum FadeState
		{
			FadeIn,
			FadingIn,
			Visible,
			FadeOut,
			FadingOut,
			Invisible
		}

		[Serializable]
		public class Range
		{
			public float min;
			public float max;
		}
		#endregion

		#region EVENTS

		public EmptyEvent OnInvisible;
		public EmptyEvent OnVisible;

		#endregion

		#region INSPECTOR
		[SerializeField]
		private bool _active = true;
		/// <summary>
		/// Setting it also activates or deactivates the GameObject, which stops Update, and so
		/// DoUpdate, while it is off.
		/// </summary>
		public bool active
		{
			get { return _active; }
			set
			{
				if (value != _active)
				{
					_active = value;
					gameObject.SetActive(value);
				}
			}
		}
		
		[SerializeField]
		private bool _useUpdateToRefresh = true;
		
		[SerializeField][Tooltip("The color of the halo")]
		private Color _color = Color.green;
		
		/// <summary>
		/// Alpha values used as the bounds of the pulse.
		/// </summary>
		[SerializeField][Tooltip("Transparency percentage bounds allowed for the halo")]
		private Range _blinkRange;
		
		[SerializeField][Tooltip("The blink time of the halo")][UnityEngine.RangeAttribute(0.05f, 5f)]
		private float _blinkTime = 0.5f;

		[Required]
		[SerializeField]
		private Texture2D _fadeTexture;

		/// <summary>
		/// A value that is not positive disables the too-far check, because isTooFar only tests
		/// distance when this is above zero.
		/// </summary>
		[SerializeField]
		private float _minDistanceShow = -1f;

		[SerializeField]
		private float _distanceToHide = 1.5f;
		#endregion

		#region MEMBERS
		public FadeState fadeState { get; private set; } = FadeState.Visible;
		private BlinkState _blinkState = BlinkState.Min;

		private Material _outlineMat;
		private Color _lastColor;
		private bool _colorChanged;
		private bool _initDone;

		private IUser _activeUser;
		#endregion

		#region PROPERTIES
		public string asyncInitFamily => "005_XR_COMPONENTS";
		public bool asyncInitDone { get; private set; }

		public Color color
		{
			get { return _color; }
			set { _color = value; }
		}

		public Texture2D fadeTexture
		{
			get { return _fadeTexture; }
		}

		private IUser activeUser
		{
			get
			{
				if(_activeUser == null)
				{
					_activeUser = NotifyManager.instance.activeUser;
				}
				return _activeUser;
			}
		}
		#endregion

		#region STATIC METHODS

		/// <summary>
		/// Instantiates the pooled Halo prefab at position under DynamicParent.root and overrides
		/// color, timing and pulse bounds before Init; returns null when the pool gives no usable
		/// prefab.
		/// </summary>
		public static Halo CreateHalo(Vector3 position, Color color, float blinkTime = 0.5f, float minBlinkRange = 0.1f, float maxBlinkRange = 0.5f)
		{
			Halo halo = null;

			GameObject originalHalo = Pool<GameObject>.Get("Halo", typeof(PrefabPool));
			if (!originalHalo.IsComponentDestroyed())
			{
				halo = UnityEngine.Object.Instantiate<GameObject>(originalHalo, position, Quaternion.identity, DynamicParent.root).GetComponent<Halo>();
				halo._color = color;
				halo._blinkTime = blinkTime;
				halo._blinkRange.min = minBlinkRange;
				halo._blinkRange.max = maxBlinkRange;
				halo.Init(); //since its a new halo and isnt going to be initialized. We have to init it manually
			}

			return halo;
		}
		#endregion

		#region INSTANCE METHODS

		/// <summary>
		/// True also when the user or the transform is gone, which makes DoUpdate hide the halo;
		/// with _distanceToHide 1.5, a foot position 1 unit away hides it.
		/// </summary>
		public bool minDistanceReached
		{
			get
			{
				return activeUser.IsDestroyed() || this.transform.IsComponentDestroyed() || Vector3.Distance(activeUser.footPosition, this.transform.position) < _distanceToHide;
			}
		}
		public bool isTooFar
		{
			get
			{
				bool returnValue = false;
				if (_minDistanceShow > 0 && !activeUser.IsDestroyed())
				{
					returnValue = Vector3.Distance(activeUser.footPosition, this.transform.position) > _minDistanceShow;
				}
				return returnValue;
			}
		}

		public void Awake()
		{

			AsyncInitializerManager.Register(this, order: 1);
		}

		public void OnDestroy()
		{

			AsyncInitializerManager.Unregister(this);
		}
		#endregion

		#region ASYNC INITIALIZATION
		/// <summary>
		/// Waits one frame before Init; asyncInitDone tells the initializer it has finished.
		/// </summary>
		public System.Collections.IEnumerator AsyncInit()
		{
			yield return null;
			Init();
			asyncInitDone = true;
		}

		/// <summary>
		/// Runs once: the material instance gets the fade texture as a one-element texture array,
		/// plus the starting color.
		/// </summary>
		private void Init()
		{
			if (!_initDone)
			{
				_outlineMat = GetComponent<Renderer>().material;
				_outlineMat.SetTexture("_Textures", Texture2DArrayGenerator.Generate(new Texture2D[] { _fadeTexture }));
				_outlineMat.SetColor(__COLOR_TEXT, _color);
				_lastColor = _color;
				_initDone = true;
			}
		}
		#endregion
		#region UPDATES

		private void Update()
		{

			if (_useUpdateToRefresh)
				DoUpdate();
		}

		public void DoUpdate() 
		{
			if (active && _initDone)
			{
				bool isTooFar = this.isTooFar;
				bool minDist = this.minDistanceReached;
				
				UpdateHalo(minDist || isTooFar);

				// SetColor only stores the value; the new RGB reaches the material when the next
				// DOColor tween starts, because every tween target is built from _color.
				if (_lastColor != _color)
				{
					_lastColor = _color;
					_colorChanged = true;
				}
				if (_colorChanged)
				{
					SetColor(_color);
					_colorChanged = false;
				}

				if (minDist || isTooFar)
				{
					if (fadeState == FadeState.Visible)
					{
						fadeState = FadeState.FadeOut;
					}
					else if (fadeState == FadeState.Invisible)
					{
						// Keeps the alpha pinned at zero while the halo is hidden.
						_outlineMat.color = _outlineMat.color.Alpha(0);
					}
				}
				else if (fadeState == FadeState.Invisible)
				{
					// Once the halo is fully invisible and back in range, a fade-in is requested;
					// mid-fade states are left alone until their tween finishes.
					fadeState = FadeState.FadeIn;
				}
			}
		}

		private void UpdateHalo(bool minDist)
		{
			if (fadeState == FadeState.FadeIn || fadeState == FadeState.FadeOut)
			{
				// Killing the tweens on the material stops any pulse, and Pause keeps the blink
				// switch below from starting another one until the fade-in callback sets Min.
				DOTween.Kill(this._outlineMat);
				_blinkState = BlinkState.Pause;

				switch (fadeState)
				{
					case FadeState.FadeIn:
						fadeState = FadeState.FadingIn;

						// The fade-in reaches alpha 0.5 in half the blink time; with _blinkTime
						// 0.5 that takes 0.25 seconds.
						_outlineMat.DOColor(new Color(_color.r, _color.g, _color.b, 0.5f), __COLOR_TEXT, _blinkTime / 2.0f).OnComplete(delegate ()
							{
								fadeState = FadeState.Visible;
								_blinkState = BlinkState.Min;

								try
								{
									OnVisible?.Invoke();
								}
								catch (Exception e)
								{
									Debug.LogException(e);
								}
							}
						);
						break;
					case FadeState.FadeOut:
						fadeState = FadeState.FadingOut;

						_outlineMat.DOColor(new Color(_color.r, _color.g, _color.b, 0.0f), __COLOR_TEXT, _blinkTime).OnComplete(delegate ()
							{
								fadeState = FadeState.Invisible;

								try
								{
									OnInvisible?.Invoke();
								}
								catch (Exception e)
								{
									Debug.LogException(e);
								}
							}
						);
						break;
				}
			}

			// While the halo should be hidden, no pulse starts; after a fade-out the phase stays
			// at Pause anyway.
			if (!minDist)
			{
				switch (_blinkState)
				{
					case BlinkState.Min:
						_blinkState = BlinkState.MinToMax;

						_outlineMat.DOColor(new Color(_color.r, _color.g, _color.b, _blinkRange.max), __COLOR_TEXT, _blinkTime).OnComplete(delegate ()
							{
								_blinkState = BlinkState.Max;
							}
						);
						break;
					case BlinkState.Max:
						_blinkState = BlinkState.MaxToMin;

						_outlineMat.DOColor(new Color(_color.r, _color.g, _color.b, _blinkRange.min), __COLOR_TEXT, _blinkTime).OnComplete(delegate ()
							{
								_blinkState = BlinkState.Min;
							}
						);
						break;
				}
			}
		}

		public void SetColor(Color color)
		{
			this._color = color;
		}

		#endregion
	}
}
