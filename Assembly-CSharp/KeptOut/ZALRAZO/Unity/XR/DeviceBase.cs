/*
 * Holds the state shared by XR devices: which user drives the device, which hand side it follows,
 * the grab and click sphere-cast settings and the latest hit. Subclasses call RaycastWith to probe
 * the scene, and SimpleGrabClickRaycast is also available to them. Both pick their ray through
 * GetRay, which asks the active user for the ray of this side and pass. The grab pass runs before
 * the click pass, and targetGrabbed records whether the grab pass produced the current target;
 * that flag in turn selects the radius and distance. AsyncInit loads the global ray length and
 * grab radius, then subscribes to NotifyManager so later changes reach the settings through
 * OnMessage.
 */
using ZALRAZO.Unity.XR.Raycast;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using ZALRAZO.Unity.XR.Generic;
using ZALRAZO.Unity.XR.Highlight;
using Color = UnityEngine.Color;

namespace ZALRAZO.Unity.XR {
	
	/// <summary>
	/// A device is in charge of allowing an interaction with the world for a XRUser. It does not take care of the input.
	/// 
	/// 	•	Device: x, y, z, distance, item, hand, *input, *output, highlighting material.
	/// 
	/// 	•	Events: Activate (button X), Enter (enter item), Leave (leave item), OnInput ...
	/// 
	/// A Device is in charge of providing a way to interact with the world.
	///	We shall keep the x, y, z, distance, item, hand, highlighting material.
	/// input and output might be kept into a sub-device (input device controler, image visualization device (on-screen or 3D?)).
	/// </summary>
	public abstract partial class DeviceBase : ReplayableBase, IUserDevice {

		/// <summary>
		/// Grab and click sphere-cast profiles; AsyncInit and OnMessage may overwrite the click
		/// distance and the grab radius, but only when that profile's changeDistanceAllowed flag is
		/// set.
		/// </summary>
		[Header("Raycasting Settings")]
		[SerializeField]
		private DeviceSphereCastSettings _grab = new DeviceSphereCastSettings(0.1f, 0.001f, true, true);
		[SerializeField]
		private DeviceSphereCastSettings _click = new DeviceSphereCastSettings(0.01f, 2.0f, false, true);

		[SerializeField]
		protected bool _active = false;
	    private RaycastPass _raycastPass;
		private Side _side = Side.Left;
		private RaycastHit _activeHit;
		protected bool _targetGrabbed = false;
		protected bool _targetLocked = false;
        // a tick on which _active user is not null. 0 give us current user, -1 give us none
        protected long activeTick = 0;
		protected IUser _activeUser = null;
		protected List<ITargetInteractive> _activeTargets = null;
		protected List<Type> _targetTypes = null;
        [NonSerialized]
        public GizmoSettings gizmoSettings = new GizmoSettings();
        private static ZALRAZO.Utils.Log.ILogger _logger = null;

		protected abstract void ClearTargets ();

		public override ReplayManager.OrderingLevel orderingLevel { get { return ReplayManager.OrderingLevel.Ordered;  } }

		/// <summary>
		/// Turning the device off empties activeTargets and runs the subclass ClearTargets through
		/// the explicit interface method; assigning the value it already has does nothing, so
		/// targets are not cleared twice.
		/// </summary>
		public virtual bool active {
			get {
				return _active;
			}
			set {
				if (_active != value) {
					_active = value;
					if (!value) {
						((IUserDevice)this).ClearTargets();
					}
				}
			}
		}

		public RaycastPass raycastPass {
			get { return _raycastPass; }
			protected set { _raycastPass = value; }
		}

        public DeviceSphereCastSettings grab {
            get { return _grab; }
        }

        public DeviceSphereCastSettings click {
            get { return _click; }
        }

        public Side side {
			get { return _side; }
			set { _side = value; }
		}

		/// <summary>
		/// Resolves the controller for this device's hand on the active user; returns null when the
		/// user is missing or destroyed, or when side is neither Left nor Right.
		/// </summary>
		public IControllerInput input {
			get {
				IControllerInput rtn = null;
				if (!IGameObjectHelper.IsDestroyed(activeUser)) {
					switch (side) {
						case Side.Left:
							rtn = activeUser.input.left;
							break;
						case Side.Right:
							rtn = activeUser.input.right;
							break;
					}
				}
				return rtn;
			}
		}

		public abstract List<Type> targetTypes { get; }
		public abstract ZALRAZO.Unity.XR.Highlight.Color highlightColor { get; set; }
		public RaycastHit activeHit {
			get {
				return _activeHit;
			}
			set {
				_activeHit = value;
			}
		}
		
		public bool targetGrabbed {
			get {
				return _targetGrabbed;
			}
			set {
				_targetGrabbed = value;
			}
		}
		public bool targetLocked {
			get {
				return _targetLocked;
			}
			set {
				_targetLocked = value;
			}
		}

		/// <summary>
		/// The setter stamps activeTick with the current replay tick only when a user is assigned
		/// to a device that had none. The getter returns null while activeTick is positive and not
		/// yet passed, then clears it. For example, a user assigned at tick 40 reads as null during
		/// tick 40; the first read at tick 41 resets activeTick to 0 and returns the user. An
		/// activeTick of zero or below, such as the -1 written by DeviceBlinkInteractiveElement,
		/// returns the stored user directly.
		/// </summary>
		public IUser activeUser {
			get {
				// need to reset as a device may be taken by another user in between its own update loop
				if (activeTick > 0 && ReplayManager.currentTick > activeTick) {
					activeTick = 0;
				}
				if (activeTick > 0) {
					IGameObjectHelper.IsDestroyed(_activeUser);
					return null;
				} else {
					return _activeUser;
				}
			}
            set {
                if(value != null && _activeUser == null) {
                    activeTick = ReplayManager.currentTick;
                }
                _activeUser = value;
            }
		}

		/// <summary>
		/// Created lazily so subclasses and ClearTargets can use the list without a null check.
		/// </summary>
		public virtual List<ITargetInteractive> activeTargets {
			get {
				if (_activeTargets == null) {
					_activeTargets = new List<ITargetInteractive>();
				}
				return _activeTargets;
			}
		}
		/// <summary>
		/// Empties the shared list first, then lets the subclass drop its own target state.
		/// </summary>
		void IUserDevice.ClearTargets () {
			activeTargets.Clear();
			ClearTargets();
		}

        /// <summary>
        /// While a target is grabbed the grab profile applies, otherwise the click profile.
        /// </summary>
        public float radius {
            get {
                if (targetGrabbed) {
                    return grab.radius;
                } else {
                    return click.radius;
                }
            }
        }

        public float distance {
            get {
                if (targetGrabbed) {
                    return grab.distance;
                } else {
                    return click.distance;
                }
            }
        }

        /// <summary>
        /// Draws a sphere sliding between the ray origin and the ray end, with ratio following
        /// (sin(3t)+1)/2 so it moves from 0 to 1 and back; at t = 0 it sits at the midpoint. The
        /// grab pass is drawn for i = 0 and the click pass for i = 1, and each is skipped when its
        /// gizmo switch or the user's matching flag is off.
        /// </summary>
        protected void OnDrawGizmos () {
            if (targeterReady) { 
                float ratio = (Mathf.Sin(Time.timeSinceLevelLoad * 3) + 1) / 2;
                for (int i = 0; i <= 1; i++) {
                    Color color = Color.red;
                    Ray ray = new Ray();
                    DeviceSphereCastSettings settings = null;
                    switch (i) {
                        case 0:
                            // Grab
                            if (!gizmoSettings.drawGrab || !activeUser.useGrab) {
                                continue;
                            }
                            ray = GetRay(side, RaycastPass.Grab);
                            settings = grab;
                            color = gizmoSettings.grabColor;
                            break;
                        case 1:
                            // Click
                            if (!gizmoSettings.drawClick || !activeUser.useClick) {
                                continue;
                            }
                            ray = GetRay(side, RaycastPass.Click);
                            settings = click;
                            color = gizmoSettings.clickColor;
                            break;
                    }
                    color.a = 0.8f;
                    Gizmos.color = color;
                    Vector3 pointStart = ray.origin;
                    Vector3 pointEnd = ray.origin + (ray.direction * settings.distance);
                    Vector3 pointCurrent = Vector3.Lerp(pointStart, pointEnd, ratio);
                    Gizmos.DrawSphere(pointCurrent, settings.radius);
                    if (gizmoSettings.selected) {
                        GizmosUtils.DrawText("RAY", pointCurrent, 18, 0.0f, color);
                        // ORIGIN shows on even whole seconds since level load and DESTINATION on
                        // odd ones, so the two labels alternate once per second.
                        if ((int)Time.timeSinceLevelLoad % 2 == 0) {
                            GizmosUtils.DrawText("ORIGIN", pointStart, 18, 0.0f, color);
                        } else {
                            GizmosUtils.DrawText("DESTINATION", pointEnd, 18, 0.0f, color);
                        }
                    }
                    color = Color.magenta;
                    color.a = 0.8f;
                    // A hit point of exactly Vector3.zero is treated as no hit, so nothing magenta
                    // is drawn for it.
                    if (!activeHit.point.Equals(Vector3.zero)) {
                        Gizmos.color = color;
                        Gizmos.DrawSphere(activeHit.point, settings.radius);
                        Gizmos.DrawLine(ray.origin, activeHit.point);
                    }
                }
            }
            // OnDrawGizmosSelected sets this flag and each pass here clears it, so it must be set
            // again for the labels to keep showing.
            gizmoSettings.selected = false;
        }

        protected virtual void OnDrawGizmosSelected () {
            gizmoSettings.selected = true;
        }

		[Obsolete("Please use targeterReady")]
		protected virtual bool userReady {
			get {
				return targeterReady;
			}
		}

		/// <summary>
		/// The checks short-circuit left to right, so activeUser is confirmed alive before its
		/// locked flag and input are read.
		/// </summary>
		public virtual bool targeterReady {
			get {
				return active && !IGameObjectHelper.IsDestroyed(activeUser) && !activeUser.locked && input.active;
			}
		}

		public override string asyncInitFamily => "004_XR_DEVICES";

        /// <summary>
        /// Waits one frame before reading GlobalXRSettings, then copies the default click length
        /// and grab radius into whichever profiles allow changes. It subscribes to NotifyManager
        /// messages before running the base initialisation.
        /// </summary>
        public override IEnumerator AsyncInit () {
            yield return null;
            if(click.changeDistanceAllowed) {
                click.distance = GlobalXRSettings.defaultRayLength;
            }
            if (grab.changeDistanceAllowed) {
                grab.radius = GlobalXRSettings.grabRadius;
            }
            NotifyManager.instance.OnMessage += OnMessage;
		    yield return base.AsyncInit();
        }

        public override void OnDestroy () {
            base.OnDestroy();
            // Checks isInstantiated first, so teardown unsubscribes only from a NotifyManager that
            // already exists.
            if(NotifyManager.isInstantiated) {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }

        public virtual Ray GetRay(Side side, RaycastPass pass) {
            return activeUser.GetRay(side, pass);
        }

        public virtual Ray GetRay() {
            return activeUser.GetRay(side, raycastPass);
        }

		/// <summary>
		/// Tries the grab pass first when the user allows grabbing; any non-null result marks the
		/// target as grabbed. The click pass runs only when grabbing is off or found nothing, and
		/// its result becomes the return value.
		/// </summary>
		public T RaycastWith<T>(string[] passThrough = null, bool targetSearch = true, bool targetCount = true) where T:ITargetInteractive {
			T target = default(T);
			if (activeUser.useGrab) {
				Ray ray = GetRay(side, RaycastPass.Grab);
				RaycastHit hitCache = activeHit;
				target = RaycastSinglePass<T>(grab, ray, passThrough, targetSearch, targetCount);
				_targetGrabbed = target != null;
				if (_targetGrabbed) {
					// Refines activeHit with a ray from the grab ray origin along the negated hit
					// normal, reaching 1.1 times the grab radius; the first hit on the same
					// collider replaces activeHit.
					RaycastHit[] hits = Physics.RaycastAll(ray.origin, -activeHit.normal, grab.radius * 1.1f);
					for (int i = 0; i < hits.Length; i++) {
						if (hits[i].collider == activeHit.collider) {
							activeHit = hits[i];
							break;
						}
					}
					// A refined distance of zero or less restores hitCache, the hit held before
					// the grab pass ran.
					if (activeHit.distance <= 0) {
						activeHit = hitCache;
					}
				}
			} else {
				_targetGrabbed = false;
			}
			if (_targetGrabbed == false && activeUser.useClick) {
				Ray ray = GetRay(side, RaycastPass.Click);
				target = RaycastSinglePass<T>(click, ray, passThrough, targetSearch, targetCount);
			}
			return target;
		}

        /// <summary>
        /// Collects grab and click sphere-cast hits into one sequence sorted by hit distance,
        /// nearest first. Forbidden skips a pass, Forced runs it regardless of the user, and
        /// DependsOnUser follows the user's useGrab or useClick flag. When the grab pass does not
        /// run, targetGrabbed is reset to false.
        /// </summary>
        protected IEnumerable<RaycastInfo> SimpleGrabClickRaycast(bool needToProcessGrabNormal, RaycastPermission grabPermission = RaycastPermission.DependsOnUser, RaycastPermission clickPermission = RaycastPermission.DependsOnUser) {
            List<RaycastInfo> hits = new List<RaycastInfo>();
            bool grab = grabPermission != RaycastPermission.Forbidden && (activeUser.useGrab || grabPermission == RaycastPermission.Forced);
            bool click = clickPermission != RaycastPermission.Forbidden && (activeUser.useClick || clickPermission == RaycastPermission.Forced);
            if (grab) {
                Ray ray = GetRay(side, RaycastPass.Grab);
                RaycastHit[] h = Physics.SphereCastAll(ray, this.grab.radius, this.grab.distance);
                foreach (RaycastHit hit in h) {
                    // With needToProcessGrabNormal, a grab hit at distance zero or less is
                    // replaced by the first ray-cast hit on the same collider along the negated
                    // normal, within the grab radius; if no hit matches, that grab hit is left
                    // out.
                    if (hit.distance <= 0 && needToProcessGrabNormal) {
                        RaycastHit[] normalHits = Physics.RaycastAll(ray.origin, -hit.normal, this.grab.radius);
                        for (int i = 0; i < normalHits.Length; i++) {
                            if (normalHits[i].collider == hit.collider) {
                                hits.Add(new RaycastInfo {
                                    hit = normalHits[i],
                                    pass = RaycastPass.Grab,
                                    side = side
                                });
                                break;
                            }
                        }
                    } else {
                        hits.Add(new RaycastInfo {
                            hit = hit,
                            pass = RaycastPass.Grab,
                            side = side
                        });
                    }
                }
            } else {
                _targetGrabbed = false;
            }
            if (click) {
                Ray ray = GetRay(side, RaycastPass.Click);
                RaycastHit[] h = Physics.SphereCastAll(ray, this.click.radius, this.click.distance);
                foreach (RaycastHit hit in h) {
                    hits.Add(new RaycastInfo {
                        hit = hit,
                        pass = RaycastPass.Click,
                        side = side
                    });
                }
            }
            // OrderBy is deferred, but the list is already complete, so callers see every
            // collected hit sorted when they enumerate.
            return hits.OrderBy(h => h.hit.distance);
        }

        /// <summary>
        /// Both messages expect parameters[0] to be a boxed float, and each is applied only where
        /// the matching profile allows changes.
        /// </summary>
        protected virtual void OnMessage (UnityEngine.MonoBehaviour sender, string message, params object[] parameters) {
            switch(message) {
                case "default_ray_length_changed":
                    if(click.changeDistanceAllowed) {
                        click.distance = (float)parameters[0];
                    }
                    break;
                case "default_grab_radius_changed":
                    if (grab.changeDistanceAllowed) {
                        grab.radius = (float)parameters[0];
                    }
                    break;
            }
        }

        [Conditional("DEBUG_DEVICE")]
        public static void Draw(Bounds bounds, Color lineColor) {
        }

		#region Logging
		/// <summary>
		/// Fetched lazily from the registered ILogging; if none is registered it stays null and the
		/// lookup repeats on the next access.
		/// </summary>
		public static ZALRAZO.Utils.Log.ILogger logger {
			get {
                if(_logger == null) {
                    ILogging logging = Implementator.Get<ILogging>();
                    if (logging != null) {
                        _logger = logging.Get("UnityLogger", "DEVICE");
                    }
                }
				return _logger;
			}
		}

		/// <summary>
		/// Because of the Conditional attribute, calls to these helpers, together with their
		/// arguments, are dropped from builds that lack the DEBUG_DEVICE symbol.
		/// </summary>
		[Conditional("DEBUG_DEVICE")]
		public static void Log (string format, params object[] paramList) {
			logger.Info(format, paramList);
		}
		[Conditional("DEBUG_DEVICE")]
		public static void LogWarning (string format, params object[] paramList) {
			logger.Warn(format, paramList);
		}
		[Conditional("DEBUG_DEVICE")]
		public static void LogError (string format, params object[] paramList) {
			logger.Error(format, paramList);
		}
		#endregion
        #region IGameObject
        /// <summary>
        /// The explicit IGameObject members forward to the component's own transform, gameObject
        /// and enabled.
        /// </summary>
        Transform IGameObject.transform {
            get { return transform; }
        }

        GameObject IGameObject.gameObject {
            get { return gameObject; }
        }

        bool IGameObject.enabled {
            get { return enabled; }
            set { enabled = value; }
        }
        #endregion
    }
}
