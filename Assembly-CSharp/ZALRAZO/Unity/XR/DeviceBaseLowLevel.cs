using System.Linq;
using System;
using UnityEngine;
using ZALRAZO.Unity.Types;
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Unity.XR;
using System.Collections;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.XR.Highlight;
using ZALRAZO.Unity.XR.Generic;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Audio;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Base abstract class for device XR.
	/// </summary>
	public abstract class DeviceBaseLowLevel : ReplayableBase, IUserDevice
	{
		#region MEMBERS
		#region DEVICE SETTINGS
		/// <summary>
		/// The user item has been selected as raycast
		/// </summary>
		public RaycastPass raycastPass { get; protected set; }

		/// <summary>
		/// The grab and click sphere casts use separate settings. radius and distance switch
		/// between them according to targetGrabbed.
		/// </summary>
		[Header("Raycasting Settings")]
		/// <summary>
		/// The grab data of this device
		/// </summary>
		[SerializeField, Tooltip("The grab data of this device")]
		private DeviceSphereCastSettings _grab = new DeviceSphereCastSettings(0.1f, 0.001f, true, true);

		/// <summary>
		/// The grab data of this device
		/// </summary>
		public DeviceSphereCastSettings grab => _grab;

		/// <summary>
		/// The click data of this device
		/// </summary>
		[SerializeField, Tooltip("The grab data of this device")]
		private DeviceSphereCastSettings _click = new DeviceSphereCastSettings(0.01f, 2f, false, true);

		/// <summary>
		/// The click data of this device
		/// </summary>
		public DeviceSphereCastSettings click => _click;
		
		public Side side { get; set; }
        /// <summary>
        /// The input controller of headset to this device. Return null if headsets has been deactivate
        /// </summary>
        public IControllerInput input
        {
			// Returns null when activeUser is destroyed, or when side is neither left nor right.
			get
			{
				IControllerInput _input = null;
				if (!activeUser.IsDestroyed())
				{
					switch (side)
					{
						case Side.left:
							_input = activeUser.input.left;
							break;
						case Side.right:
							_input = activeUser.input.right;
							break;
					}
				}
				return _input;
			}
		}

		/// <summary>
		/// The target if the raycast hit
		/// </summary>
		public RaycastHit activeHit { get; set; }

		[SerializeField] protected Highlight.Color _highlightColor = Highlight.Color.Purple;
		protected RaycastHit[] _cachedHits = new RaycastHit[20];

		/// <summary>
		/// A flag that specifies if the current target is grabbed or not
		/// </summary>
		public bool targetGrabbed { get => _targetGrabbed; set => _targetGrabbed = value; }

		/// <summary>
		/// A flag that specifies if the current target is locked or not
		/// </summary>
		public bool targetLocked { get => _targetLocked; set => _targetLocked = value; }

		/// <summary>
		/// The radius of the raycast
		/// </summary>
		public float radius => targetGrabbed ? grab.radius : click.radius;

		/// <summary>
		/// The distance of the raycast
		/// </summary>
		public float distance => targetGrabbed ? grab.distance : click.distance;

		/// <summary>
		/// The list of types that are supported by this device
		/// </summary>
		protected List<Type> _targetTypes;

		/// <summary>
		/// The list of types that are supported by this device
		/// </summary>
		public abstract List<Type> targetTypes { get; }

		/// <summary>
		/// Flag that indicates if the grab target is been grabbed now
		/// </summary>
		protected bool _targetGrabbed;

		/// <summary>
		/// Flag that indicates if the target is been locked now (The target will not change, if device is grabbing now)
		/// </summary>
		protected bool _targetLocked;
		#endregion

		#region USER MANAGEMENT
		/// <summary>
		/// The game device is active or not
		/// </summary>
		public override bool active
		{
			get => _active;
			set
			{
				// Acts only on a real change. Deactivating hides this device's click-delay
				// indicator and clears its targets, while activating does nothing more.
				if (_active != value)
				{
					_active = value;
					if (!value)
					{
						ClickDelayInstances.instance.ForceHideClickDelay(this);
						ClearTargets();
					}
				}
			}
		}

		protected long activeTick;
		/// <summary>
		/// The user that contain this item now
		/// </summary>
		protected IUser _activeUser;

		/// <summary>
		/// Active user to whom is an headset.
		/// </summary>
		public IUser activeUser
		{
			get
			{
				// After a user is first assigned, the getter returns null for the rest of that
				// replay tick. For example, if assigned at tick 40, it gives null at tick 40 and
				// the user from tick 41. Devices that set activeTick to -1 skip this delay because
				// -1 is never above 0.
				if (activeTick > 0 && ReplayManager.currentTick > activeTick)
					activeTick = 0;
				if (activeTick > 0)
					return null;
				return _activeUser;
			}
			set
			{
				// Only a change from no user to a user starts the delay. Swapping one user for
				// another does not.
				if (value != null && _activeUser == null)
					activeTick = ReplayManager.currentTick;
				_activeUser = value;
			}
		}

		protected List<ITargetInteractive> _activeTargets;
		/// <summary>
		/// The user targets that contain this item now
		/// </summary>
		public virtual List<ITargetInteractive> activeTargets
		{
			get
			{
				if (_activeTargets == null)
					_activeTargets = new List<ITargetInteractive>();
				return _activeTargets;
			}
		}
		#endregion
		#endregion



		/// <summary>
		/// Current highlight-color
		/// </summary>
		public virtual Highlight.Color highlightColor { get => _highlightColor; set => _highlightColor = value; }

		public abstract void ClearTargets();

        #region XR CORE OVERRIDE INHERITANCE
        public override void GenerateReplayId()
        {
            // The id combines the type name and the object name. Two devices of one type with the
            // same name produce the same id.
            ApplyNewReplayId(string.Format("_0003_user-device-{0}-{1}", GetType().Name, name));
        }

        /// <summary>
        /// -1 is cast straight to the enum and need not match a named OrderingLevel member.
        /// </summary>
        public override OrderingLevel orderingLevel => (OrderingLevel)(-1);

        /// <summary>
        /// Test if the controller is ready to work
        /// </summary>
        public virtual bool targeterReady => asyncInitDone && active && !activeUser.IsDestroyed() && !activeUser.locked && input.active && !input.lockedButton;

		public override string asyncInitFamily => "004_XR_DEVICES";

        public override IEnumerator AsyncInit()
        {
			// Waits one frame before reading GlobalXRSettings and registering.
			yield return null;

			// The global values apply only where the settings allow a change. Click takes the ray
			// length as its distance, and grab takes the grab radius.
			if (click.changeDistanceAllowed)
				click.distance = GlobalXRSettings.defaultRayLength;
			if (grab.changeDistanceAllowed)
				grab.radius = GlobalXRSettings.grabRadius;

			// The device is registered before the base initialisation runs.
			DeviceInstances.Register(this);
			yield return base.AsyncInit();
		}
        public override void OnDestroy()
        {
			base.OnDestroy();
			// Unregisters after the base teardown.
			DeviceInstances.Unregister(this);
		}
		#endregion

		#region USER METHODS
		public virtual Ray GetRay(Side side, RaycastPass pass) => activeUser.GetRay(side, pass);

		public virtual Ray GetRay() => activeUser.GetRay(side, raycastPass);

		/// <summary>
		/// Implementation of default Raycasting in this aplication
		/// </summary>
		/// <param name="needToProcessGrabNormal">If the grabbed object is hitten with the top, it will return the normals of this hits</param>
		/// <param name="grabPermission">The permission for grabbing raycast</param>
		/// <param name="clickPermission">The permission for clicking raycast</param>
		/// <returns></returns>
		protected IEnumerable<RaycastInfo> SimpleGrabClickRaycast(bool needToProcessGrabNormal, RaycastPermission grabPermission = RaycastPermission.Both, RaycastPermission clickPermission = RaycastPermission.Both)
		{
			List<RaycastInfo> results = new List<RaycastInfo>();
			// Forbidden always blocks a pass and Forced always runs it. Otherwise the user's
			// useGrab or useClick flag decides.
			bool doGrab = grabPermission != RaycastPermission.Forbidden && (activeUser.useGrab || grabPermission == RaycastPermission.Forced);
			bool doClick = clickPermission != RaycastPermission.Forbidden && (activeUser.useClick || clickPermission == RaycastPermission.Forced);
			if (doGrab)
			{
				Ray ray = GetRay(side, RaycastPass.Manipulation);
				// _cachedHits holds 20 entries, and further hits are dropped. The click pass
				// reuses the same buffer, so grab hits are copied into results first.
				int nhits = Physics.SphereCastNonAlloc(ray, grab.radius, _cachedHits, grab.distance);
                // A new 10-entry buffer is allocated on every grab pass.
                RaycastHit[] resultAux = new RaycastHit[10];
                for (int i = 0; i < nhits; ++i)
				{
                    // Firs approach, we need to get the normal in the object using less radius
                    if (_cachedHits[i].distance <= 0 & needToProcessGrabNormal)
					{
						int localHits = Physics.RaycastNonAlloc(ray.origin, -_cachedHits[i].normal, resultAux, grab.radius);
                        for (int j = 0; j < localHits; ++j)
                        {
							if (resultAux[j].collider == _cachedHits[i].collider)
							{
								results.Add(new RaycastInfo() { hit = resultAux[j], pass = RaycastPass.Manipulation, side = side });
								break;
							}
						}
					}
					else
					{
						results.Add(new RaycastInfo() { hit = _cachedHits[i], pass = RaycastPass.Manipulation, side = side });
					}
				}
			}
			else
			{
				// Clearing the grabbed flag makes radius and distance report the click values.
				_targetGrabbed = false;
			}
			if (doClick)
			{
				Ray ray = GetRay(side, RaycastPass.UserInterface);
				int hits = Physics.SphereCastNonAlloc(ray, click.radius, _cachedHits, click.distance);
				for (int i = 0; i < hits; ++i)
				{
					results.Add(new RaycastInfo() { hit = _cachedHits[i], pass = RaycastPass.UserInterface, side = side });
				}
			}
			// Merges both passes nearest first. The sort runs lazily on each enumeration, and
			// overlap hits with distance 0 come first.
			return from h in results orderby h.hit.distance select h;
		}

		/// <summary>
		/// Calls are removed unless DEBUG_DEVICE is defined.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_DEVICE")]
		public static void Draw(Bounds bounds, UnityEngine.Color lineColor) { }
		#endregion
	}
}
