using DG.Tweening;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Events;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
	//! Physical tool.
	/*!
		\ingroup Target

		Tools are take and store toolbox item data as well as trigger stuff when used.
		They can be stored on Toolboxes (Container item types) or in Users (IUserItem and ContainerItem types)
		The Tool behaviour holds the events when interracting with the item as well as "IUserAnimation" types which holds users animations
		\sa IUserItem
		\sa ContainerItem
		\sa Container
		\sa Toolbox
	*/
	[AddComponentMenu("ZALRAZO/Target/Tool [ITargetDefault]")]
	public class Tool : ContainerItem, ITargetDefault, UserInventory.IUserInventoryItem
	{
		public UserInventory.IUserInventoryItemData inventoryData { get { return _inventoryData; } }

		[SerializeField]
		protected UserInventory.InventoryItemData _inventoryData;

		//! Stuff can only be placed, equipped or attached
		public enum State
		{
			//! Stuff thrown in environment
			Dropped,
			//! Stuff lying down on an object
			Settled,
			//! Stuff stored in a box
			Stored,
			//! Stuff held in hand
			Handled,
			//! Stuff used by the user (mask, suit, ...)
			Equipped
		}

		//! State of the tool.
		public State state = State.Settled;

		//! Type of this item.
		public enum Type
        {
            //! Stuff used by hands of the user (gloves, telephone, ...)
            Device,
            //! Stuff used by the user (mask, suit, ...)
            Equipement
        }

		public Type type;

		//! Type of container accepting this tool.
		public override System.Type GetContainerType()
		{
			System.Type result = null;
			// Any other value of type leaves the result null, meaning no container type accepts
			// this tool.
			switch (type)
			{
				case Type.Device:
					result = typeof(Toolbox);
					break;
				case Type.Equipement:
					result = typeof(SafetyBox);
					break;
			}
			return result;
		}

		//! Colliders stored on initialization.
		List<Collider> storedColliders = new List<Collider>();

		//! Sets the colliders enabled or not as they were before.
		/*! \param value The state to set the colliders to.*/
		public void SetStoredCollidersEnabled(bool value)
		{
			foreach (var item in storedColliders)
			{
				item.enabled = value;
			}
		}

        //! Equipped event type of the item.
        [System.Serializable]
        public class OnEquippedEvent : UnityEvent<Side, IUser> { }
        //! Event to be called when the tool is equipped.
        public OnEquippedEvent OnEquipped;

        //! Named materials of the tool.
        Dictionary<Transform, Material[]> _materials;

        //! Unity init asyncronous function.
        public override string asyncInitFamily { get { return "103_GENERAL_BEHAVIOURS"; } }
		//! Unity init asyncronous function.
		public override System.Collections.IEnumerator AsyncInit()
		{
			yield return base.AsyncInit();
			// The original material arrays of the root and its direct children are kept so
			// SetMatActive(false) can restore them. Deeper descendants are not tracked.
			_materials = new Dictionary<Transform, Material[]>();

			var meshRenderer = GetComponent<MeshRenderer>();
			if (meshRenderer)
			{
				_materials.Add(transform, meshRenderer.materials);
			}
			for (int i = 0; i < transform.childCount; i++)
			{
				meshRenderer = transform.GetChild(i).GetComponent<MeshRenderer>();
				if (meshRenderer)
				{
					_materials.Add(transform.GetChild(i), meshRenderer.materials);
				}
			}

			if (inventoryData != null && inventoryData.storeToInventory)
			{
				if (inventoryData.icon == null)
				{
					inventoryData.icon = Pool<Sprite>.Get("generic_inventory_item", typeof(SpritePool));
				}

				if (string.IsNullOrEmpty(inventoryData.inventoryItemName)) {
					inventoryData.inventoryItemName = message;
				}
			}

			// The transform is captured after base initialisation, so this becomes the spot the
			// tool returns to when released.
			SaveTransform();

			if (inventoryData != null)
			{
				if (inventoryData.storeBehaviour == UserInventory.StoreBehaviour.autoWhenInit)
				{
					// Persistent items are added to the active user's inventory as soon as they
					// are created.
					NotifyManager.instance.activeUser.inventory.Add(this);
				}
			}

			NotifyManager.SendMessage(this, "tool_created", this);
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			NotifyManager.SendMessage(this, "tool_destroyed", this);
			if (currentSequence != null)
				currentSequence.Kill();
		}

		//! Store the tool in its container.
		public bool Store()
		{
			bool result = false;
			// Colliders disabled by Grab are turned back on and the list is emptied before
			// storing, so a later call cannot re-enable colliders from an older grab.
			SetStoredCollidersEnabled(true);
			storedColliders.Clear();

			if (container != null)
			{
				if (container.Add(this))
				{
					state = State.Stored;
					result = true;
				}
			}
			return result;
		}

		//! Let the item settle wherever it is.
		public bool Settle()
		{
			bool result = false;
			// With bypassContainer set, or with no container, settling always succeeds and only
			// replays the return animation.
			if (!bypassContainer && container)
			{
				result = container.Remove(this);
			}
			else
			{
				result = true;
			}
			if (result)
			{
				RestoreTransform();
			}
			return result;
		}

		//! Grab the tool in hands.
		/*! \param side The user hand to grab the item.*/
		public void Grab(Side side, IUser user)
		{
			if (user != null)
			{
				// Only the colliders that were enabled at grab time are recorded, so restoring
				// them never turns on a collider that was already off.
				storedColliders.Clear();
				List<Collider> _colliders = new List<Collider>();
				gameObject.GetComponents<Collider>(_colliders);
				foreach (var item in _colliders)
				{
					if (item.enabled)
					{
						storedColliders.Add(item);
					}
				}
				SetStoredCollidersEnabled(false);

				// The tool only becomes Handled when the user accepts the grab. If user.Grab
				// returns null, the state stays as it was and the colliders stay disabled.
				var userDevice = user.Grab(side, gameObject);
				if (userDevice != null)
				{
					// The handler removes itself on the first "release" for this exact device, so
					// every successful grab registers exactly one listener.
					Message.OnMessageDelegate del = null;
					del = (MonoBehaviour sender, string message, object[] parameters) =>
					{
						if (message == "release" &&
							parameters.Length > 0 && parameters[0] == userDevice)
						{
							NotifyManager.instance.OnMessage -= del;
							Release();
						}
					};

					NotifyManager.instance.OnMessage += del;
					state = State.Handled;
				}
			}
		}

		//! Release the tool.
		public void Release()
		{
			// When the item is being stored to the inventory, the user releases it; the container
			// and settle path below does not run.
			if (inventoryData.storingToInventory)
			{
				NotifyManager.instance.activeUser.Release(this.gameObject);
			}
			else
			{
				state = State.Dropped;
				if (active && !inventoryData.storingToInventory)
				{
					if (!bypassContainer)
					{
						// If the container refuses the tool, or there is no container, it falls
						// back to returning to its saved spot.
						if (!Store())
						{
							Settle();
						}
					}
					else
					{
						Settle();
					}
				}
			}
		}

		//! Equip the tool.
		public bool Equip(Side side, IUser user)
		{
			bool result = false;
			// If the tool is already Equipped it is rejected and also logs the "user did not
			// accept" warning.
			if (user != null && state != State.Equipped)
			{
				result = user.inventory.Add(this);
				if (result)
				{
					state = State.Equipped;
					// An exception thrown by a listener is logged, so highlight removal and the
					// user animation still run.
					try
					{
						OnEquipped.Invoke(side, user);
					}
					catch (System.Exception e)
					{
						UnityEngine.Debug.LogException(e);
					}
					NotifyManager.highlight.Off(gameObject);
					IUserAnimation animation = GetComponent<IUserAnimation>();
					if (animation != null)
					{
						animation.Play(side, user);
					}
				}
			}
			else
			{
				UnityEngine.Debug.LogWarningFormat("{0} Equip ignored because user did not accept it", ReplayManager.prefix);
			}
			return result;
		}

		//! Sets the activation state of the tool.
		/*! \param state The state of the tool activation.*/
		public void SetMatActive(bool state)
        {
            if (state)
            {
                var meshRenderer = GetComponent<MeshRenderer>();
                if (meshRenderer)
                {
                    var mat = Pool<Material>.Get("matActive", typeof(MaterialPool));
                    Material[] materials = meshRenderer.materials;
                    for (int i = 0; i < materials.Length; i++)
                    {
                        materials[i] = mat;
                    }
                    meshRenderer.materials = materials;
                }
                for (int i = 0; i < transform.childCount; i++)
                {
                    meshRenderer = transform.GetChild(i).GetComponent<MeshRenderer>();
                    if (meshRenderer)
                    {
						var mat = Pool<Material>.Get("matActive", typeof(MaterialPool));
                        Material[] materials = meshRenderer.materials;
                        for (int j = 0; j < materials.Length; j++)
                        {
                            materials[j] = mat;
                        }
                        meshRenderer.materials = materials;
                    }
                }
            }
            else
            {
                var meshRenderer = GetComponent<MeshRenderer>();
                if (meshRenderer)
                {
                    // This throws if a renderer was added after AsyncInit, because the dictionary
                    // only holds renderers that were found at init.
                    meshRenderer.materials = _materials[transform];
                }
                for (int i = 0; i < transform.childCount; i++)
                {
                    meshRenderer = transform.GetChild(i).GetComponent<MeshRenderer>();
                    if (meshRenderer)
                    {
                        meshRenderer.materials = _materials[transform.GetChild(i)];
                    }
                }
            }
		}

		//! Take off the tool by the user.
		public void UI_TakeOff(Side side, IUser user)
		{
			Takeoff(side, user);
		}

		//! Takeoff a tool.
		/*! \param side The hand holding the tool.*/
		public bool Takeoff(Side side, IUser user)
		{
			bool result = false;
			if (user != null && user.inventory.Remove(this))
			{
				IUserAnimation animation = GetComponent<IUserAnimation>();
				if (animation != null)
				{
					animation.Revert(side, user);
				}
				SetMatActive(false);
				state = State.Stored;
				result = true;
			}
			else
			{
				UnityEngine.Debug.LogWarningFormat("{0} Take off ignored because user did not accept it", ReplayManager.prefix);
			}
			return result;
		}

		//! Class to store source transformation of the item.
		TransformData transformData;
		//! Saves the tool transformation.
		void SaveTransform()
		{
			// Any running return animation is stopped without completing, so its OnComplete cannot
			// overwrite the state after a new save.
			Kill(false);

			transformData = new TransformData();
			transformData.CopyFrom(transform);
		}

		//! Restore tool transformation.
		/*! \param animated Restore with animation or not.*/
		void RestoreTransform(bool animated = true)
		{
			if (transformData != null)
			{
				// Running tweens on the transform are killed first so that a Toolbox PopDown or
				// PopUp cannot fight this return animation.
				transform.DOKill(false);
				// The parent is restored before the tween starts because the saved position and
				// rotation are world values and the scale is a local one.
				transform.parent = transformData.parent;

				if (animated)
				{
					// Duration in seconds equals the distance in metres, clamped to the range 1 to
					// 5, so a tool 0.4 m away takes 1 s to return and one 12 m away takes 5 s.
					float duration = Vector3.Distance(transform.position, transformData.position);
					duration = Mathf.Clamp(duration, 1f, 5f);

					var seq = DOTween.Sequence();
					seq.Append(transform.DORotate(transformData.rotation.eulerAngles, duration).SetEase(Ease.InBack));
					seq.Join(transform.DOMove(transformData.position, duration).SetEase(Ease.InBack));
					seq.Join(transform.DOScale(transformData.localScale, duration).SetEase(Ease.InBack));
					// The state only becomes Settled once the animation ends, so until then a
					// Dropped or Stored tool keeps that state for OnInteract.
					seq.OnComplete(() =>
					{
						state = State.Settled;
						if(gameObject.GetComponent<Collider>() != null)
						{
							gameObject.GetComponent<Collider>().enabled = true;
						}
					});
					currentSequence = seq;
				}
				else
				{
					transform.SetPositionAndRotation(transformData.position, transformData.rotation);
					transform.localScale = transformData.localScale;
					state = State.Settled;
					if (gameObject.GetComponent<Collider>() != null)
					{
						gameObject.GetComponent<Collider>().enabled = true;
					}
				}
			}
		}

		//! Executes when a user device interracts with the tool.
		/*! \param userDevice The device interacting with the item.*/
		protected override bool DoInteract(IUserDevice userDevice)
		{
			base.DoInteract(userDevice);
			if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
			{
				switch (state)
				{
					case State.Settled:
						if (userDevice.input.IsButtonDown(ButtonID.A))
						{
							if (bypassContainer)
							{
								Grab(userDevice.side, userDevice.activeUser);
							}
							else if (container && container.allowFilling)
							{
								// The current spot is saved again before storing, so a later
								// Settle brings the tool back here and not to its first position.
								SaveTransform();
								Store();
							}
						}
						break;

					case State.Stored:
						if (userDevice.input.IsButtonDown(ButtonID.A))
						{
							switch (type)
							{
								case Type.Device:
									// A Device is grabbed only after the toolbox lets it go. If
									// the grab does not take hold, the tool is put back in the
									// box.
									if (container && container.Remove(this))
									{
										Grab(userDevice.side, userDevice.activeUser);
										if (state != State.Handled)
										{
											Store();
										}
									}
									break;
								case Type.Equipement:
									Equip(userDevice.side, userDevice.activeUser);
									break;
							}
						}
						else if (userDevice.input.IsButtonDown(ButtonID.B))
						{
							Settle();
						}
						break;

					case State.Dropped:
						if (userDevice.input.IsButtonDown(ButtonID.A))
						{
							if (bypassContainer)
							{
								Grab(userDevice.side, userDevice.activeUser);
							}
							else if (!Store())
							{
								Settle();
							}
						}
						else if (userDevice.input.IsButtonDown(ButtonID.B))
						{
							Settle();
						}
						break;

					case State.Handled:
						if (userDevice.input.IsButtonDown(ButtonID.B))
						{
							Release();
						}
						break;

					case State.Equipped:
						if (userDevice.input.IsButtonDown(ButtonID.A))
						{
							Takeoff(userDevice.side, userDevice.activeUser);
						}
						break;
				}
				return true;
			}
			return false;
		}

		//! Pointer to the current running sequence.
		Sequence currentSequence;
		//! Kill the current running sequence.
		/*! \param complete Kill the sequence by completing it or not.*/
		public void Kill(bool complete = false)
		{
			if (currentSequence != null)
				currentSequence.Kill(complete);
		}

		//! Complete the current running sequence.
		/*! \param withCallbacks Complete the sequence with callback or not.*/
		public void Complete(bool withCallbacks = true)
		{
			if (currentSequence != null)
				currentSequence.Complete(withCallbacks);
		}

		//! Logger of the Tool.
		static Core.Utils.Log.ILogger _logger;
		//! Get logger for Tool behaviour.
		public static Core.Utils.Log.ILogger logger
		{
			get
			{
				if (_logger == null)
				{
					var logging = Core.Utils.Implementator.Get<Core.Utils.Log.ILogging>();
					if (logging != null)
					{
						_logger = logging.Get("UnityLogger", "TOOL");
					}
				}
				return _logger;
			}
		}

		//! Logs a condfitional message in debug mode.
		[Conditional("DEBUG_TOOL")]
		public static new void Log(string format, params object[] paramList)
		{
			// These calls are removed unless DEBUG_TOOL is defined. logger can be null when no
			// ILogging implementation exists.
			logger.Info(format, paramList);
		}

		//! Logs a condfitional warning in debug mode.
		[Conditional("DEBUG_TOOL")]
		public static new void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}

		//! Logs a condfitional error in debug mode.
		[Conditional("DEBUG_TOOL")]
		public static new void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}
	}
}
