using ZALRAZO.Unity.XR.Highlight;
using ZALRAZO.Unity.XR.UserInventory;
using DG.Tweening;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using C = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Unity.XR
{
	//! Toolbox container specialized class.
	/*!
		\ingroup Target

		Toolboxes' contents are animated around their origination point.
	*/
	[AddComponentMenu("ZALRAZO/Target/Toolbox (Container) [ITargetDefault]")]
	public class Toolbox : Container, ITargetDefault, IHighlight
	{
		//! State of the toolbox.
		//! The toolbox can only be closed or open
		public enum State
		{
			Open,
			Closed,
			Opening,
			Closing
		};

		//! Toolbox Settings
		[Header("Toolbox Settings")]
		public bool allowPicking = true;
		//! Enable/Disable auto collider generation.
		public bool autoCollider = true;
		//! Distance from the toolbox main origin point (the toolbox transform within the scene) to the items when the Toolbox is opened.
		public float radius = 2.0f;
		public float dropHeigt = 2;
		public Vector3 offset;
		public bool autoFindCenter;
		[Header("Auto-radius Settings")]
		public bool autoAdapt;
		//! Radius minimum/maximum (in meters): arbitrary distance from the center of the toolbox.
		/*!
		It is the minimal distance between the center of the toolbox and the toolbox. If the toolbox is too small, this parameter might have to be changed inside the prefab.
		The Toolbox prefab with the following scale was tested: X = 0.3, Y = 0.3, Z = 0.02
		*/
		public float radiusMin = 0.1f, radiusMax = 1.0f;
		public int minCount = 1, maxCount = 10;
		//! Current state of the toolbox.
		public State state { get; private set; }
		//! The Anchor of the toolbox.
		/*! It is the place where the Ordered GameObjects are anchored.*/
		GameObject mainAnchor;
		//! Current playing sequence.
		Sequence currentSequence;
		//! User which initiated the toolbox.
		IUser user;

		// Animation
		Animation animation;
		Animator animator;

		//! Highlight color depending on the toolbox state.
		public Highlight.Color highlightColor
		{
			get
			{
				Highlight.Color color = C.Clear;
				switch (state)
				{
					case State.Open:
					case State.Opening:
						color = C.Green;
						break;
					case State.Closed:
					case State.Closing:
						color = C.Blue;
						break;
				}
				return color;
			}
			set
			{
				UnityEngine.Debug.Log("Not implemented");
			}
		}

		//! Logger of the Tooltion. 
		static Core.Utils.Log.ILogger _logger;
		//! Unity asynchronous startup.
		public override IEnumerator AsyncInit()
		{
			yield return null;
			user = NotifyManager.instance.activeUser;
			animation = GetComponent<Animation>();
			animator = GetComponent<Animator>();
			if(autoCollider && !gameObject.GetComponent<Collider>())
			{
				gameObject.AddComponent<BoxCollider>();
			}
			mainAnchor = new GameObject();
			mainAnchor.name = "MainAnchor";
			mainAnchor.transform.parent = transform;
			mainAnchor.transform.localPosition = Vector3.zero + offset;
			if (autoFindCenter)
			{
				Vector3 position = Vector3.zero;
				Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
				foreach (var rend in renderers)
				{
					position += rend.bounds.center;
				}
				// Renderer bounds are in world space, so their average is assigned to the world
				// position and replaces the offset placement.
				mainAnchor.transform.position = position / renderers.Length;
			}

			// The box starts closed, so any items already present arc into the anchor.
			Close();

			asyncInitDone = true;
		}

		//! Unity Update().
		void Update()
		{
			if (asyncInitDone && !autoFindCenter)
			{
				// The anchor is pinned at the offset every frame, unless the centre was
				// auto-found during init.
				mainAnchor.transform.localPosition = offset;
			}
		}

		//! Unity Late Update().
		void LateUpdate()
		{
			// While the box is not closed, each item gradually turns toward the user who opened
			// it.
			if (asyncInitDone && user != null && state != State.Closed)
			{
				foreach (var item in items)
				{
					Quaternion rotateTowards = Quaternion.LookRotation((user.transform.position) - item.gameObject.transform.position);
					item.gameObject.transform.rotation = Quaternion.Lerp(item.gameObject.transform.rotation, rotateTowards, Time.deltaTime);
				}
            }
		}

		//! Publish the Tool popping from the toolbox on the point of origin.
		/*! \param item The GameObject popping up.
			\param angle The angle around the point of origin.
		*/
		Sequence PopUp(ContainerItem item, float angle)
		{
			var objectBox = item.gameObject;
			var objectBoxAnchorParent = objectBox.transform.parent.gameObject;

			//Automatically change radius according to the amount of objects
			float getRadius = radius;
			if (autoAdapt)
			{
				// Radius scales linearly with the item count between the min and max pairs. With
				// the defaults, 1 item gives 0.1 m and 10 items give 1.0 m.
				getRadius = MathFuncs.Linearize(minCount, radiusMin, maxCount, radiusMax, items.Count);
			}

			float duration = 1.0f;
			var seq = DOTween.Sequence();
			seq.Append(objectBoxAnchorParent.transform.DOScale(1.0f, duration / 2.0f)
				.SetEase(Ease.OutExpo));
			seq.Join(objectBox.transform.DOLocalMove(new Vector3(0, getRadius, 0), duration)
				.SetEase(Ease.OutExpo));
			seq.Join(objectBoxAnchorParent.transform.DOLocalRotate(new Vector3(0, 0, angle), duration, RotateMode.FastBeyond360));
			return seq;
		}

		//! Publish the Tool popping from the toolbox point of origin down to the floor.
		/*! \param item The GameObject popping down.
		*/
		Sequence PopDown(ContainerItem item)
        {
			var objectBoxAnchorParent = item.gameObject.transform.parent.gameObject;

			// Each item arcs through its own slightly different point on the way back in, so the
			// items do not land in lockstep.
			float heightProportion = UnityEngine.Random.Range(0.8f, 1f);

			Vector3 dropPoint = Vector3.Lerp(item.gameObject.transform.position, mainAnchor.transform.position, heightProportion);

			//Random.Range is used to be less uniform
			dropPoint.y += dropHeigt;

			var seqDataPath = new System.Collections.Generic.List<Vector3> { item.gameObject.transform.position, dropPoint, mainAnchor.transform.position };
			// A quarter of a second per metre to the anchor, clamped to the range 0.5 to 4 s,
			// before the item adjusts it.
			float duration = (Vector3.Distance(item.gameObject.transform.position, mainAnchor.transform.position) / 4); //nb: the more the distance the longer the animation
			duration = Mathf.Clamp(duration, 0.5f, 4.0f);
			duration = item.ComputeDurationAndResetSpeed(duration);

			var seqData = DOTween.Sequence();
			seqData.Append(objectBoxAnchorParent.transform.DOLocalRotate(new Vector3(0, 0, 0), duration)
			    .SetEase(Ease.InBack));
		    seqData.Join(objectBoxAnchorParent.transform.DOScale(0.0f, duration)
			    .SetEase(Ease.InBack));
            seqData.Join(item.gameObject.transform.DOPath(seqDataPath.ToArray(), duration, PathType.CatmullRom)
				.SetEase(Ease.InQuad));
			return seqData;
		}

		//! Open the toolbox.
		/*! \param update ...*/
		void Open(bool update = false)
		{
			if (state == State.Closed || state == State.Closing)
			{
				if (animation)
					animation.CrossFade("Open");

				if (animator)
					animator.SetTrigger("Open");
			}
			state = State.Opening;
			float angle = 0f;
			var seq = DOTween.Sequence();
			foreach (var item in items)
			{
				seq.Join(PopUp(item, angle));
                // Items are spread over 160 degrees: 5 items are placed 40 degrees apart at 0, 40,
                // 80, 120 and 160. With one item the step divides by zero, but it is added only
                // after that single item has been placed.
                angle += 160.0f / (items.Count - 1);
			}
			if (!update)
				seq.Join(mainAnchor.transform.DOLocalRotate(new Vector3(0.0f, 0.0f, -80.0f), 1.0f, RotateMode.FastBeyond360));
			seq.OnComplete(() =>
			{
				state = State.Open;
			});
			currentSequence = seq;
		}

		//! Publish the items in the toolbox into the 3d environment.
		void Close()
		{
			if (animation)
				animation.CrossFade("Close");
			if (animator)
				animator.SetTrigger("Close");
			state = State.Closing;
			var seq = DOTween.Sequence();
			foreach (var item in items)
			{
				seq.Join(PopDown(item));

				//Add small delay between every sequence call to add randomness
				seq.PrependInterval(0.02f);

			}
			// A zero-length tween resets the main anchor rotation after the items have landed,
			// undoing the -80 degree turn made by Open.
			seq.Append(mainAnchor.transform.DOLocalRotate(new Vector3(0, 0, 0), 0, RotateMode.FastBeyond360));
			seq.OnComplete(() =>
			{
				state = State.Closed;
			});
			currentSequence = seq;
		}

		//! Add a tool to the toolbox.
		/*! \param item The GameObject to be added to the toolbox.*/
		public override bool Add(ContainerItem item)
		{
			bool result = false;
			if (base.Add(item))
			{
				//Kill before adding GameObject 
				item.gameObject.transform.DOKill(false);

				//Create a dummy object and place it as an anchor
				//this object does not move, the parent will be rotated.
				var objectAnchor = new GameObject();
				objectAnchor.name = "Anchor";
				objectAnchor.transform.parent = mainAnchor.transform;
                objectAnchor.transform.localPosition = Vector3.zero;

                //Current item point of origin is the object created above (parent anchor is created above)
                //The object is now contained by a parent to animate it, this
                //parent will be destroyed when the item is removed from the ToolBox.
                item.gameObject.transform.parent = objectAnchor.transform;

				var seq = PopDown(item);
				// An item added while the box is open falls into the box first and then fans out
				// again together with the others.
				if (state == State.Open || state == State.Opening)
				{
					seq.OnComplete(() =>
					{
						Open(true);
					});
				}
				currentSequence = seq;
				result = true;
            }
			return result;
		}

		//! Remove an item from the toolbox.
		/*! \param item The item to be removed from the toolbox.*/
		public override bool Remove(ContainerItem item)
		{
			// The items list changes before the fan is rebuilt, so Open(true) spaces only the
			// items that remain.
			items.Remove(item);
			Kill(false);

			//Update parent rotating anchore after taking off element from the plate
			var objectHolder = item.gameObject.transform.parent.gameObject;
			item.gameObject.transform.parent = null;
			Destroy(objectHolder);

			// Removing an item always re-fans the remaining items and sets the state to Opening,
			// even if the box was closed.
			Open(true);
			return true;
		}

		//! Kill the current toobox animation.
		/*! \param complete Finish the animation before killing it or not.
							The finished state must be killed as well to stay so.
		*/
		public void Kill(bool complete = false)
		{
			if (currentSequence != null)
			{
				currentSequence.Kill(complete);
				// Killing a sequence skips its OnComplete, so the state is moved to the end state
				// here to avoid staying in Opening or Closing.
				switch (state)
				{
					case State.Closing:
						state = State.Closed;
						break;
					case State.Opening:
						state = State.Open;
						break;
				}
			}
		}

		//! Complete the animation before killing it or not.
		/*! \param withCallback ...*/
		public void Complete(bool withCallbacks = true)
		{
			if (currentSequence != null)
				currentSequence.Complete(withCallbacks);
		}

		//! Get the logger for the toolbox.
		public static Core.Utils.Log.ILogger logger
        {
            get
            {
                if(_logger == null)
                {
                    var logging = Core.Utils.Implementator.Get<Core.Utils.Log.ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "TOOLBOX");
                    }
                }
                return _logger;
            }
        }

		//! Log a message into the logger when defined.
		[Conditional("DEBUG_TOOLBOX")]
		public new static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		//! Process pointer events.
		/*! \param event The event.
			\param userDevice The device used.
		*/
		public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
		{
			bool addTool = false;
			return addTool | Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice) |
				Target.ValidateInteraction(pointer, this, typeof(ITargetInteractive), userDevice);
		}

		//! Process interractions.
		/*! \param userDevice The device used.*/
		protected override bool DoInteract(IUserDevice userDevice)
		{
			if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
			{
				if (userDevice.input.IsButtonDown(ButtonID.A))
				{
					if (state == State.Closing || state == State.Closed)
					{
						Kill(false);
						Open(false);
						user = userDevice.activeUser;
					}else if (state == State.Opening || state == State.Open)
					{
						Kill(false);
						Close();
						user = null;
					}
				}
			}
			if (Target.ValidateDevice(this, typeof(ITargetInteractive), userDevice))
			{
				if (userDevice.input.IsButtonDown(ButtonID.A))
				{
					var heldObject = userDevice.activeUser.GetDevice(userDevice.side);
					//if the hand holds an object, release it
					if (heldObject.gameObject.GetComponent<ContainerItem>())
					{
						userDevice.activeUser.Release(heldObject.gameObject);
					}
				}
			}
			return true;
		}
	}
}
