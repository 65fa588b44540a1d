/*
 * Base for pointer and interaction targets. OnPointer clears the per-call validation caches and
 * rejects the event when the target is inactive or CanValidatePointerInteraction refuses. It then
 * validates against ITargetInteractive and each type Target caches for this class, recording every
 * result. If any passes, the enter, stay or exit hook runs, and only when that hook accepts do
 * sound, haptics, tooltip and the public event follow. OnInteract repeats this with device
 * validation, DoInteract and the click event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public abstract class TargetBase : BlinkableItem, ITargetInteractive, IUserTarget
	{
		#region Events
		/// <summary>
		/// The public accessors forward to private backing events so the protected event methods
		/// below can raise them. An override of an accessor that does not call base keeps its
		/// handlers from those raises.
		/// </summary>
		private event TargetEvent _OnClick;
		public virtual event TargetEvent OnClick
		{
			add => _OnClick += value;
			remove => _OnClick -= value;
		}

		private event TargetEvent _OnEnter;
		public virtual event TargetEvent OnEnter
		{
			add => _OnEnter += value;
			remove => _OnEnter -= value;
		}

		private event TargetEvent _OnStay;
		public virtual event TargetEvent OnStay
		{
			add => _OnStay += value;
			remove => _OnStay -= value;
		}

		private event TargetEvent _OnExit;
		public virtual event TargetEvent OnExit
		{
			add => _OnExit += value;
			remove => _OnExit -= value;
		}
		#endregion
		
		#region Properties and fields
		/// <summary>
		/// If <c>true</c>, then all devices allowed; otherwise, only the devices allowed.
		/// <br /> Returns -- <b>true</b> or <b>false</b>.
		/// <br />
		/// </summary>
		[SerializeField] private bool _allowAllDevices;

		/// <summary>
		/// If <c>true</c>, it will do a light vibration when entering the target.
		/// </summary>
		[SerializeField]
		private bool _hapticFeedbackWhenEnter = true;

		/// <summary>
		/// If <c>true</c>, it will do a light vibration when leaving the target.
		/// </summary>
		[SerializeField]
		private bool _hapticFeedbackWhenExit = true;

		/// <summary>
		/// Returns if the target is active or not.
		/// </summary>
		public override bool active
		{
			get => base.active;
			set
			{
				// Only a real change plays a clip, so setting the same value twice is silent. The
				// disable clip plays when turned off and the enable clip when turned on.
				if (base.active != value)
				{
					base.active = value;
					
					if (!value)
					{
						if (!_soundPlayer.IsDestroyed())
							_soundPlayer.PlayDisableClip();
					}
					else 
					{
						if (!_soundPlayer.IsDestroyed())
							_soundPlayer.PlayEnableClip();
					}
				}
			}
		}

		protected ObjectsSoundPlayer _soundPlayer;
		protected Collider _collider;
		protected Collider[] _childColliders;

		/// <summary>
		/// Deactivates the target.
		/// </summary>
		/// <param name="userDevice">The user device.</param>
		/// <returns>Returns if the target must have a OnPointer event.</returns>
		public bool DeactivateTargetWithDevice(IUserDevice userDevice)
		{
			// The exit is dispatched before deactivating because OnPointer rejects every event
			// while inactive. In the reverse order, the exit hook and event would never run.
			bool returnValue = OnPointer(PointerEvent.POINTER_EXIT, userDevice);
			active = false;
			return returnValue;
		}

		/// <summary>
		/// Performs the actual interaction; its result decides whether the click event fires and
		/// what OnInteract returns.
		/// </summary>
		protected abstract bool DoInteract(IUserDevice userDevice);

		/// <summary>
		/// Returns if its true to use all the users objects or if its false to just use the available objects per user.
		/// <br /> Returns -- <b>true</b> or <b>false</b>.
		/// <br />
		/// </summary>
		public bool allowAllDevices
		{
			get => _allowAllDevices;
			set => _allowAllDevices = value;
		}
		
		/// <summary>
		/// Returns if its true to play a light vibration sequence when the user enter with the device in the target.
		/// </summary>
		public bool hapticFeedbackWhenEnter
		{
			get => _hapticFeedbackWhenEnter;
			set => _hapticFeedbackWhenEnter = value;
		}
		
		/// <summary>
		/// Returns if its true to play a light vibration sequence when the user leaves the target with the cursor.
		/// </summary>
		public bool hapticFeedbackWhenExit
		{
			get => _hapticFeedbackWhenExit;
			set => _hapticFeedbackWhenExit = value;
		}
		#endregion
		
		#region Private Methods
		/// <summary>
		/// Per-type record of the last validation result for enter, stay and exit, held in slots 0,
		/// 1 and 2.
		/// </summary>
		protected class InteractionState
		{
			public Type type;
			public bool[] interactionStates;

			public InteractionState(Type type)
			{
				this.type = type;
				interactionStates = new bool[3];
			}

			public void Clear()
			{
				interactionStates[0] = false;
				interactionStates[1] = false;
				interactionStates[2] = false;
			}

			/// <summary>
			/// Any other event falls to slot 0, sharing the enter slot.
			/// </summary>
			private int GetIndexFromPointerEvent(PointerEvent pointerEvent)
			{
				return pointerEvent switch
				{
					PointerEvent.POINTER_ENTER => 0,
					PointerEvent.POINTER_STAY => 1,
					PointerEvent.POINTER_EXIT => 2,
					_ => 0,
				};
			}
			
			public void UpdatePointerEventState(PointerEvent pointerEvent, bool newState)
			{
				interactionStates[GetIndexFromPointerEvent(pointerEvent)] = newState;
			}

			public bool GetInteractionState(PointerEvent pointerEvent)
			{
				return interactionStates[GetIndexFromPointerEvent(pointerEvent)];
			}
		}
		
		/// <summary>
		/// Holds one entry per validated type, found by linear scan. Entries are kept across calls;
		/// only their flags are cleared.
		/// </summary>
		private readonly List<InteractionState> _interactionsStates = new List<InteractionState>(10);
		/// <summary>
		/// Device validation results per type, filled by OnInteract and emptied at the start of
		/// each OnPointer call.
		/// </summary>
		private readonly Dictionary<Type, bool> _devicesStates = new Dictionary<Type, bool>();

		/// <summary>
		/// Returns false both for a type that was never validated and for one that failed.
		/// </summary>
		protected bool GetInteractionState(Type type, PointerEvent pointer)
		{
			bool result = false;
			for (int i = 0; i < _interactionsStates.Count; i++)
			{
				if (_interactionsStates[i].type == type)
				{
					result = _interactionsStates[i].GetInteractionState(pointer);
					break;
				}
			}

			return result;
		}
		
		protected bool GetDeviceState(Type type)
		{
			_devicesStates.TryGetValue(type, out var result);
			return result;
		}
		#endregion
		
		#region Initializer & Virtual Methods
		/// <summary>
		/// Base init runs to completion before the colliders and sound player are cached and
		/// Target's type list for this class is built.
		/// </summary>
		public override IEnumerator AsyncInit()
		{
			yield return base.AsyncInit();
	        
			_collider = GetComponent<Collider>();
			_childColliders = GetComponentsInChildren<Collider>();
			_soundPlayer = GetComponent<ObjectsSoundPlayer>();
			Target.CacheTargetTypes(GetType());
		}
		public override void OnDestroy()
		{
			Target.GenericDestroyTarget(this);
	        
			base.OnDestroy();
		}

		/// <summary>
		/// Validates if the pointer interaction can handled.
		/// </summary>
		/// <param name="pointer">The pointer event.</param>
		/// <param name="userDevice">The user device.</param>
		/// <returns>If was validated (<b>true</b>) or not (<b>false</b>).</returns>
		protected virtual bool CanValidatePointerInteraction(PointerEvent pointer, IUserDevice userDevice)
		{
			return true;
		}
		/// <summary>
		/// Both caches are reset on every call, so afterwards GetInteractionState and
		/// GetDeviceState describe only this event. An inactive or refused target leaves all flags
		/// false.
		/// </summary>
		public virtual bool OnPointer(PointerEvent pointer, IUserDevice userDevice)
		{
			bool accepted = false;

			for (int i = 0; i < _interactionsStates.Count; i++)
			{
				_interactionsStates[i].Clear();
			}
			_devicesStates.Clear();
			
			if (!active || !CanValidatePointerInteraction(pointer, userDevice)) 
				return accepted;
			
			// The |= operator does not short-circuit, so the per-type validation always runs and
			// fills its cache. For example, if ITargetInteractive fails but one cached type
			// passes, accepted is true.
			accepted = ValidateTargetInteractive(pointer, userDevice);
			accepted |= ValidateInteraction(pointer, userDevice);
			
			if (accepted)
			{
				// The hook result replaces accepted. A hook returning false suppresses sound,
				// haptics, tooltip and event, and makes OnPointer return false.
				switch (pointer)
				{
					case PointerEvent.POINTER_ENTER:
						accepted = OnPointerEnter(userDevice);
						if (accepted)
							OnEnterEvent(userDevice);
						break;
					case PointerEvent.POINTER_STAY:
						accepted = OnPointerStay(userDevice);
						if (accepted)
							OnStayEvent(userDevice);
						break;
					case PointerEvent.POINTER_EXIT:
						accepted = OnPointerExit(userDevice);
						if (accepted)
							OnExitEvent(userDevice);
						break;
					default:
						break;
				}
			}
			
			return accepted;
		}
		
		protected bool ValidateInteraction(PointerEvent pointer, IUserDevice userDevice)
		{
			bool result = false;
			Type componentType = GetType();
			// Ensures the type list exists before targetCache is indexed. The result is the OR
			// over all types, so with A false and B true it is true, and both results are
			// recorded.
			Target.CacheTargetTypes(componentType);
			
			for (int i = 0; i < Target.targetCache[componentType].Length; i++)
			{
				bool validationResult = Target.ValidateInteraction(pointer, this, Target.targetCache[componentType][i], userDevice);
				CacheInteractionValidation(Target.targetCache[componentType][i], pointer, validationResult);
				result |= validationResult;
			}
			
			return result;
		}
		
		protected virtual bool OnPointerEnter(IUserDevice userDevice)
		{
			return true;
		}

		protected virtual bool OnPointerStay(IUserDevice userDevice)
		{
			return true;
		}

		protected virtual bool OnPointerExit(IUserDevice userDevice)
		{
			return true;
		}

		/// <summary>
		/// Without an active user, nothing is cached and the result is false. With an active user
		/// but allowAllDevices off, false is still recorded for ITargetInteractive.
		/// </summary>
		protected virtual bool ValidateTargetInteractive(PointerEvent pointer, IUserDevice userDevice)
		{
			var result = false;
			if (userDevice.activeUser != null)
			{
				if (allowAllDevices)
				{
					result = Target.ValidateInteraction(pointer, this, typeof(ITargetInteractive), userDevice);
				}
				CacheInteractionValidation(typeof(ITargetInteractive), pointer, result);
			}
			return result;
		}
		
		/// <summary>
		/// Updates the existing entry for the type or appends a new one, so each type appears at
		/// most once.
		/// </summary>
		protected void CacheInteractionValidation(Type type, PointerEvent pointer, bool result)
		{
			bool cacheFound = false;
			for (int i = 0; i < _interactionsStates.Count; i++)
			{
				if (_interactionsStates[i].type == type)
				{
					_interactionsStates[i].UpdatePointerEventState(pointer, result);
					cacheFound = true;
					break;
				}
			}
			
			if (!cacheFound)
			{
				var newCacheResult = new InteractionState(type);
				newCacheResult.UpdatePointerEventState(pointer, result);
				_interactionsStates.Add(newCacheResult);
			}
		}

		protected void CacheDeviceValidation(Type type, bool result)
		{
			_devicesStates[type] = result;
		}
		
		/// <summary>
		/// Validation mirrors OnPointer but writes the device cache, which is not cleared here;
		/// DoInteract then has the final say.
		/// </summary>
		public virtual bool OnInteract(IUserDevice userDevice)
		{
			bool accepted = false;
			if (active)
			{
				accepted = ValidateDeviceInteractive(userDevice);
				accepted |= ValidateDeviceForInteract(userDevice);
				if (accepted)
				{
					accepted = DoInteract(userDevice);
					if (accepted)
					{
						// Exceptions from click feedback or handlers are logged, and the
						// interaction still counts as accepted.
						try
						{
							OnClickEvent(userDevice);
						}
						catch (Exception e)
						{
							Debug.LogException(e);
						}
					}
				}
			}
			
			return accepted;
		}
		
		/// <summary>
		/// Uses the same gating as ValidateTargetInteractive: with no active user nothing is
		/// cached, and with allowAllDevices off false is recorded.
		/// </summary>
		protected bool ValidateDeviceInteractive(IUserDevice userDevice)
		{
			bool result = false;
			if (userDevice.activeUser != null)
			{
				if (allowAllDevices)
				{
					result = Target.ValidateDevice(this, typeof(ITargetInteractive), userDevice);
				}
				CacheDeviceValidation(typeof(ITargetInteractive), result);
			}
			
			return result;
		}
		
		protected bool ValidateDeviceForInteract(IUserDevice userDevice)
		{
			bool result = false;
			Target.CacheTargetTypes(GetType());
			for (int i = 0; i < Target.targetCache[GetType()].Length; i++)
			{
				bool validationResult = Target.ValidateDevice(this, Target.targetCache[GetType()][i], userDevice);
				CacheDeviceValidation(Target.targetCache[GetType()][i], validationResult);
				result |= validationResult;
			}
			
			return result;
		}
		#endregion

		#region Events methods
		/// <summary>
		/// A click plays the action clip, stops blinking and hides any tooltip before listeners
		/// run.
		/// </summary>
		protected void OnClickEvent(IUserDevice userDevice)
		{
			if (!_soundPlayer.IsDestroyed()) _soundPlayer.PlayActionClip();
			StopBlinking();
			if(tooltipData.useTooltip)HideTooltip();
			_OnClick?.Invoke(this, userDevice);
		}
		
		/// <summary>
		/// Each feedback step is conditional: sound if a player exists, haptics if enabled, tooltip
		/// if configured. Listeners are invoked last.
		/// </summary>
		protected void OnEnterEvent(IUserDevice userDevice)
		{
			if (!_soundPlayer.IsDestroyed()) _soundPlayer.PlayEnterHoverClip();
			if (_hapticFeedbackWhenEnter) Haptics.PointerEnterFeedback(userDevice.input);
			if(tooltipData.useTooltip)ShowTooltip(userDevice);
			_OnEnter?.Invoke(this, userDevice);
		}

		protected void OnStayEvent(IUserDevice userDevice)
		{
			_OnStay?.Invoke(this, userDevice);
		}

		protected void OnExitEvent(IUserDevice userDevice)
		{
			if (!_soundPlayer.IsDestroyed()) _soundPlayer.PlayExitHoverClip();
			if (_hapticFeedbackWhenExit) Haptics.PointerEnterFeedback(userDevice.input);
			if(tooltipData.useTooltip)HideTooltip();
			_OnExit?.Invoke(this, userDevice);
		}
		#endregion
		#region Init
		
		public override string asyncInitFamily => XRAsyncInitFamiliesData.GENERAL_TARGETS;
		#endregion
		#region Save & Load

		/// <summary>
		/// The collider state goes through SetColliderActive, which fetches the collider itself if
		/// AsyncInit has not cached it yet; child colliders are left untouched.
		/// </summary>
		public override void LoadFromJSON(JSONNode node)
		{
			base.LoadFromJSON(node);

			allowAllDevices = node["allowAllDevices"].AsBool;
			hapticFeedbackWhenEnter = node["hoverVibration"].AsBool;
			SetColliderActive(node["_collider_enabled"].AsBool);
		}
		
		public override JSONNode SaveToJSON()
		{
			// A null base result is replaced with a new object so the target's keys can still be
			// written.
			JSONNode node = base.SaveToJSON() ?? new JSONClass();

			node["allowAllDevices"].AsBool = allowAllDevices;
			node["hoverVibration"].AsBool = hapticFeedbackWhenEnter;
			// The collider key is written only while the collider exists.
			if(!_collider.IsComponentDestroyed())node["_collider_enabled"].AsBool = _collider.enabled;
			return node;
		}
		#endregion


		/// <summary>
		/// Colliders are fetched lazily while still uncached. GetComponentsInChildren also returns
		/// this object's own collider, so includeChildren sets it again. The child list is captured
		/// once, so colliders added later are not affected.
		/// </summary>
		public virtual void SetColliderActive(bool state, bool includeChildren = false)
		{
			if (_collider == null)
			{
				_collider = GetComponent<Collider>();
			}
			if (_collider != null)
			{
				_collider.enabled = state;
			}

			if (_childColliders == null)
			{
				_childColliders = GetComponentsInChildren<Collider>();
			}
			
			if (includeChildren)
			{
				for (int i = 0; i < _childColliders.Length; i++)
				{
					_childColliders[i].enabled = state;
				}
			}
		}
	}
}
