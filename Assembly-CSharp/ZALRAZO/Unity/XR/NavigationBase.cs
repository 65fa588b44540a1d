/*
 * Gives a user two hand teleporters and drives them each frame. After its async init, it finds the
 * user component on the same object and creates a teleporter for each side from a pooled prefab,
 * parented under that side's ray direction. While init is done and navigation is unlocked,
 * DoUpdate feeds each side's stick axes to its teleporter. The callback from GetOnTeleported locks
 * navigation on enter, deactivates both teleporters on moveStart and unlocks on moveEnd, passing
 * each stage to the targeted object. Each change of locked clears both teleporters.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using ILogger = ZALRAZO.Core.Utils.Log.ILogger;
using ILogging = ZALRAZO.Core.Utils.Log.ILogging;
using ZALRAZO.Unity.Utils;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// Class Navigation base initializes right and left teleporter
	/// Also manage teleporter update
	/// </summary>
	[ZALRAZOCustomEditor]
	public abstract class NavigationBase : SimpleAsyncInitable, IUserNavigation
	{
		/// <summary>
		/// Assigned in AsyncInit, so it is null until init has run.
		/// </summary>
		protected IUser _user;

		public abstract Navigation.Type navigationType { get; }

		public IUser user { get { return _user; } }

		protected bool _locked;

		protected bool _rightTeleporterLocked;
		protected bool _leftTeleporterLocked;

		public virtual bool locked
		{
			get
			{
				return _locked;
			}
			set
			{
				// Only a real change clears the teleporters, so setting the same value again
				// leaves their state intact.
				if (_locked != value)
				{
					_locked = value;
					if (!((IGameObject)leftTeleporter).IsDestroyed())
					{
						leftTeleporter.Clear();
					}
					if (!((IGameObject)rightTeleporter).IsDestroyed())
					{
						rightTeleporter.Clear();
					}
				}
			}
		}

		/// <summary>
		/// OpenXRNavigation passes this to user.TeleportTo as the move duration.
		/// </summary>
		[Range(0.1f, 10.0f)]
		public float teleportDuration = 0.2f;

		public ITeleporter rightTeleporter { get; private set; }

		public ITeleporter leftTeleporter { get; private set; }

		public static Dictionary<Navigation.ForwardDirection, string> navigationTypeLabels { get; private set; } = new Dictionary<Navigation.ForwardDirection, string>()
		{
			{ Navigation.ForwardDirection.head,			"Tête" },
			{ Navigation.ForwardDirection.rightHand,	"Main droite"	},
			{ Navigation.ForwardDirection.leftHand,		"Main gauche"	},
			{ Navigation.ForwardDirection.bothHands,	"Deux mains" }
		};

		public override string asyncInitFamily { get { return XRAsyncInitFamiliesData.CORE; } }

		public override IEnumerator AsyncInit()
		{
			yield return null;

			// Runs one frame after init starts and before the teleporters are created, because
			// CreateTeleporter reads the user's ray directions.
			_user = GetComponent<IUser>();

			InitTeleporters();

			// DoUpdate does nothing until this is set.
			asyncInitDone = true;
		}

		protected virtual void InitTeleporters()
		{
			rightTeleporter = CreateTeleporter(Side.right);
			if (!((IGameObject)rightTeleporter).IsDestroyed())
			{
				rightTeleporter.OnActiveStateChange += TeleporterActiveStateChange;
			}
			leftTeleporter = CreateTeleporter(Side.left);
			if (!((IGameObject)leftTeleporter).IsDestroyed())
			{
				leftTeleporter.OnActiveStateChange += TeleporterActiveStateChange;
			}
		}

		/// <summary>
		/// Returns null when the pool has no prefab. The instance is named after the prefab and the
		/// side, so a prefab named X gives "X.right".
		/// </summary>
		private Teleporter CreateTeleporter(Side side)
		{
			Teleporter teleporter = null;
			var teleporterPrefab = Pool<GameObject>.Get("Teleporter", typeof(PrefabPool));
			if (teleporterPrefab)
			{
				var go = teleporterPrefab.InstantiateTo(_user.GetRayDirection(side).transform, string.Format("{0}.{1}", teleporterPrefab.name, side.ToString()), true, true, true);
				teleporter = go.GetComponent<Teleporter>();
				teleporter.side = side;
			}
			return teleporter;
		}

		/// <summary>
		/// Record, for each side, whether the ray was visible when that side's teleporter became
		/// active. Only then is the ray hidden and later shown again.
		/// </summary>
		bool _editRayVisibility_left;
		bool _editRayVisibility_right;
		/// <summary>
		/// Trace: the ray is visible and the teleporter activates, so the flag becomes true and the
		/// ray is hidden. On deactivation the flag is still true, so the ray is shown again. If the
		/// ray was hidden at activation, neither event touches it. Senders other than the two
		/// teleporters are ignored.
		/// </summary>
		private void TeleporterActiveStateChange(object sender, bool activeState)
		{
			Side? side = null;
			if (sender == rightTeleporter)
			{
				side = Side.right;
			}
			else if (sender == leftTeleporter)
			{
				side = Side.left;
			}
			if (side.HasValue)
			{
				if (activeState)
				{
					if (side.Value == Side.left)
					{
						_editRayVisibility_left = user.GetRayVisible(side.Value);
					}
					else
					{
						_editRayVisibility_right = user.GetRayVisible(side.Value);
					}
				}
				if (side.Value == Side.left)
				{
					if (_editRayVisibility_left)
					{
						user.SetRayVisible(side.Value, !activeState);
					}
				}
				else
				{
					if (_editRayVisibility_right)
					{
						user.SetRayVisible(side.Value, !activeState);
					}
				}
			}
		}

		public bool rotationAllowed;
		/// <summary>
		/// One field is shared by both teleporters. It is set on enter, used by the later stages
		/// and cleared on moveEnd.
		/// </summary>
		IUserTeleportation _teleporterTarget;
		/// <summary>
		/// The returned closure captures the teleporter. Its target is read only on enter, but
		/// targetPosition is read again at each stage.
		/// </summary>
		protected Teleport.OnTeleportDelegate GetOnTeleported(ITeleporter teleporter)
		{
			return delegate (Teleport.State state)
			{
				switch (state)
				{
					case Teleport.State.enter:
						_teleporterTarget = teleporter.target;
						if (_teleporterTarget != null)
						{
							_teleporterTarget.ManageTeleportation(state, this.user, teleporter.targetPosition);
						}
						user.input.Get(teleporter.side).HapticFeedback();
						// Locking clears both teleporters and stops DoUpdate from driving them
						// until moveEnd.
						locked = true;
						break;
					case Teleport.State.moveStart:
						rightTeleporter.active = false;
						leftTeleporter.active = false;
						if (_teleporterTarget != null)
						{
							_teleporterTarget.ManageTeleportation(state, this.user, teleporter.targetPosition);
						}
						break;
					case Teleport.State.moveEnd:
						locked = false;
						if (_teleporterTarget != null)
						{
							_teleporterTarget.ManageTeleportation(state, this.user, teleporter.targetPosition);
							_teleporterTarget = null;
						}
						break;
				}
			};
		}

		/// <summary>
		/// Returns true when the list is empty, when every target is destroyed, or when any live
		/// target has pass-through active or allows teleporter activation. Example: [destroyed A,
		/// live B with neither component] gives false, because B is live and allows nothing.
		/// </summary>
		protected bool DoesTeleporterCanBeActive(List<ITargetInteractive> activeTargets)
		{
			bool result = false;
			if (activeTargets.Count == 0)
			{
				result = true;
			}
			else
			{
				bool allTargetsDestroyed = true;
				for (int i = 0; i < activeTargets.Count; i++)
				{
					if (!((IGameObject)activeTargets[i]).IsDestroyed() && !((IGameObject)activeTargets[i]).gameObject.IsComponentDestroyed())
					{
						allTargetsDestroyed = false;

						var passThrough = ((IGameObject)activeTargets[i]).gameObject.GetComponent<ITeleporterPassThrough>();
						if (!((IGameObject)passThrough).IsDestroyed() && passThrough.passThroughActive == true)
						{
							result = true;
							break;
						}

						var allowed = ((IGameObject)activeTargets[i]).gameObject.GetComponent<ITeleporterAllowed>();
						if (!((IGameObject)allowed).IsDestroyed() && allowed.canActivateTeleporterWhenTargeted == true)
						{
							result = true;
							break;
						}
					}
				}
				// Reached without a live target, for example when every entry is destroyed.
				if (allTargetsDestroyed == true)
				{
					result = true;
				}
			}
			return result;
		}

		public virtual void DoUpdate()
		{
			if (asyncInitDone == true && locked == false && !((IGameObject)user).IsDestroyed())
			{
				if (!((IGameObject)rightTeleporter).IsDestroyed())
				{
					rightTeleporter.SetTeleportationOrientation(new Vector2(user.input.right.axisHorizontal, user.input.right.axisVertical));
					rightTeleporter.DoUpdate();
				}
				if (!((IGameObject)leftTeleporter).IsDestroyed())
				{
					leftTeleporter.SetTeleportationOrientation(new Vector2(user.input.left.axisHorizontal, user.input.left.axisVertical));
					leftTeleporter.DoUpdate();
				}
			}
		}

		private void PlayTeleportationSound()
		{
			AudioManager.instance.Play("Tp", transform);
		}

		#region Logger
		/// <summary>
		/// Created lazily on first access. It stays null, and is looked up again each time, while
		/// no ILogging implementation is registered.
		/// </summary>
		private static ILogger _logger;

		public static ILogger logger
		{
			get
			{
				if (_logger == null)
				{
					ILogging logging = ZALRAZO.Core.Utils.Implementator.Get<ILogging>();
					if (logging != null)
					{
						_logger = logging.Get("UnityLogger", "USER_NAVIGATION");
					}
				}
				return _logger;
			}
		}

		/// <summary>
		/// Calls to these methods, including evaluation of their arguments, are compiled out unless
		/// DEBUG_USER_NAVIGATION is defined.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_USER_NAVIGATION")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_USER_NAVIGATION")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_USER_NAVIGATION")]
		public static void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}
		#endregion

	}
}
