/*
 * Animates a world-space tooltip that scales in and out under an anchor object, using DOTween
 * sequences. AsyncInit, run through the registered async initializer, builds the anchor from the
 * parent and then snaps the tooltip hidden. Show and Hide each kill the running sequence and start
 * a new one. Their complete and kill callbacks set the finished flags and the shared counter.
 * While enabled, Update turns the anchor toward the active user's orientation.
 */
using ZALRAZO.Unity.XR;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class Tooltip : MonoBehaviour, ITooltip, IGameObject, ISequence, IAsyncInitable
	{
		[SerializeField]
		private Vector3 _offset = new Vector3(0f, 0.2f, 0f);
		[SerializeField]
		private bool _lookAtUser = true;

		private float delay = 0.5f;
		/// <summary>
		/// Shared by all tooltips: counts those whose show has finished or been killed and whose
		/// hide has not ended yet. activeCounted keeps each instance counted at most once.
		/// </summary>
		private static int activeCounter = 0;
		private bool activeCounted = false;

		private Transform _root;
		private Transform _anchor;

		private Sequence currentSequence;

		const float MIN_SCALE = 0.001f;

		private bool showCompleted = false;
		private bool hideCompleted = false;

		private ITextMeshProUGUI_Wrapper _text;

		public EmptyEvent OnInitDone { get; set; }

		public Vector3 offset
		{
			get => _offset;
			set => _offset = value;
		}

		Transform IGameObject.transform => this.transform;
		GameObject IGameObject.gameObject => this.gameObject;

		bool IGameObject.enabled
		{
			get => enabled;
			set => enabled = value;
		}

		public bool visible
		{
			get { return this.enabled; }
		}

		public string text
		{
			get
			{
				return _text.text;
			}

			set
			{
				if (_text == null)
				{
					// Looked up lazily so text can be set before AsyncInit runs, such as from a
					// subclass Start.
					_text = GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
				}

				if (!((IGameObject)_text).IsDestroyed())
				{
					_text.text = value;
				}
			}
		}

		public Transform root
		{
			get => _root;
			set
			{
				// Stops any running animation before reparenting. The tooltip is then reset to the
				// anchor's origin at MIN_SCALE, so it stays hidden until Show.
				Kill();

				_root = value;
				string rootName = "Root";

				if (_root != null)
				{
					rootName = _root.gameObject.name;
				}

				if (!_anchor)
				{
					_anchor = new GameObject().transform;
				}

				_anchor.name = $"{gameObject.name}@{rootName}";

				// The anchor sits between root and tooltip, so its rotation can face the user
				// while the tooltip animates its local position and scale under it.
				_anchor.transform.parent = _root;
				_anchor.transform.localScale = Vector3.one;

				if (_root != null)
				{
					_anchor.transform.localPosition = Vector3.zero;
					_anchor.transform.localRotation = Quaternion.identity;
				}
				else
				{
					// With no root, the anchor stays unparented at the tooltip's current world
					// pose.
					_anchor.transform.SetPositionAndRotation(transform.position, transform.rotation);
				}

				transform.parent = _anchor.transform;
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;
				transform.localScale = Vector3.one * MIN_SCALE;
			}
		}

		public Transform anchor => _anchor;

		public string asyncInitFamily => "005_XR_COMPONENTS";
		public bool asyncInitDone { get; private set; }


		public void Awake()
		{
			AsyncInitializerManager.Register(this);
		}

		public System.Collections.IEnumerator AsyncInit()
		{
			yield return null;

			if (root == null)
			{
				root = this.transform.parent;
			}

			if (_text == null)
			{
				_text = GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
			}

			Hide(false);
			// Hide(false) plus Complete finishes the shrink at once and runs its callback, so the
			// component starts disabled with hideCompleted set.
			Complete();

			yield return null;

			try
			{
				OnInitDone?.Invoke();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}

			asyncInitDone = true;
		}

		public void OnDestroy()
		{
			Kill();
			AsyncInitializerManager.Unregister(this);
		}

		void Update()
		{
			// Update only runs while enabled, so turning happens from Show until a hide ends. At
			// 60 fps the ratio is about 0.033, which closes roughly 3% of the remaining angle each
			// frame.
			if (asyncInitDone)
			{
				UpdateRotation(Time.deltaTime * 2f);
			}
		}

		void UpdateRotation(float ratio)
		{
			if (_lookAtUser == true)
			{
				IUser user = NotifyManager.instance.activeUser;

				if (_anchor != null)
				{
					if (user != null)
					{
						_anchor.transform.rotation = Quaternion.Lerp(_anchor.transform.rotation, user.orientation, ratio);
					}
				}
			}
		}

		/// <summary>
		/// Whether to kill and finish the current sequence, i.e. apply the related callbacks
		/// </summary>
		public void Kill(bool complete = false)
		{
			if (currentSequence != null)
			{
				currentSequence.Kill(complete);
				transform.DOKill();
			}
		}

		public void Complete(bool withCallbacks = true)
		{
			if (currentSequence != null)
			{
				currentSequence.Complete(withCallbacks);
			}
		}

		public void Show(bool delayed = true)
		{
			float showDuration = 0.25f;

			showCompleted = false;

			// Killing a running hide fires its kill callback, which disables the component, so it is
			// enabled only afterwards.
			Kill();
			this.enabled = true;

			Sequence seq = DOTween.Sequence();
			if (delayed)
			{
				// Only a tooltip appearing while none is counted waits: a 0.5 s interval, then a
				// 0.5 s scale instead of 0.25 s, while the joined move still takes 0.25 s.
				if (hideCompleted && activeCounter == 0)
				{
					seq.PrependInterval(delay);
					showDuration *= 2f;
				}
			}

			seq.Append(transform.DOScale(1f, showDuration).SetEase(Ease.OutCirc));
			seq.Join(transform.DOLocalMove(_offset, 0.25f).SetEase(Ease.OutCirc));
			seq.OnStart(() =>
			{
				UpdateRotation(1f);
			});
			seq.OnComplete(() =>
			{
				showCompleted = true;

				if (activeCounted == false)
				{
					activeCounter++;
					activeCounted = true;
				}

				currentSequence = null;
			});
			seq.OnKill(() =>
			{
				showCompleted = true;

				if (activeCounted == false)
				{
					activeCounter++;
					activeCounted = true;
				}

				currentSequence = null;
			});

			currentSequence = seq;
		}

		public void Hide(bool delayed = true)
		{
			hideCompleted = false;

			Kill();

			Sequence seq = DOTween.Sequence();

			if (delayed)
			{
				// Waits 1 s before shrinking only if this tooltip was fully shown and at most one
				// tooltip is counted. While another counted tooltip exists, hiding starts at once.
				if (showCompleted && activeCounter < 2)
				{
					seq.PrependInterval(0.5f + delay);
				}
			}
			seq.Append(transform.DOScale(MIN_SCALE, 0.25f).SetEase(Ease.OutCirc));
			seq.Join(transform.DOLocalMove(Vector3.zero, 0.25f).SetEase(Ease.OutCirc));
			seq.OnComplete(() =>
			{
				this.enabled = false;
				hideCompleted = true;

				// Decrements only if this instance was counted, so repeated hides cannot take away
				// more than this tooltip added.
				if (activeCounted)
				{
					activeCounter--;
					activeCounted = false;
				}

				currentSequence = null;
			});
			seq.OnKill(() =>
			{
				this.enabled = false;
				hideCompleted = true;

				if (activeCounted)
				{
					activeCounter--;
					activeCounted = false;
				}

				currentSequence = null;
			});
			currentSequence = seq;
		}
	}
}
