/*
 * Specializes UserBase for an XR rig. It finds the child camera, applies GlobalOpenXRUserSettings
 * to the controller model and ray anchors whenever those settings change, and asks the debug tool
 * CLI to disable ASW during StartInit. Each frame, every VisualRay is smoothed toward its device
 * ray and stretched to the hit or maximum distance. Once async init is done, the user subscribes
 * to the help HUD so that requested button names blink on the left controller model. The settings
 * also travel under an extra "openXRUserSettings" JSON key, and StepBack sphere-casts one unit
 * behind the user before teleporting.
 */
using System;
using System.Collections;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.Utils;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	public class OpenXRUser : UserBase
	{
		#region Nested
		[Serializable]
		public class VisualRay : VisualRayBase
		{
			/// <summary>
			/// Running scale tween; it is killed before a new one starts, so only one tween drives
			/// the model's scale.
			/// </summary>
			private Sequence _currentScaleSequence;

			[Serializable]
			public class MeshControllerData
			{
				[Required] public GameObject meshController;
				[Required] public ControllerType controllerID;
			}

			public ControllerType controllerType { get; set; }

			[Required]
			public GameObject trackedController;

			public override bool controllerVisible
			{
				set
				{
					// The base setter runs first so that _controllerVisible holds the new value
					// before the model is shown or hidden.
					base.controllerVisible = value;
					handControllerModelHandler.gameObject.SetActive(_controllerVisible);
				}
			}

			public override float controllerScale
			{
				set
				{
					base.controllerScale = value;
					_currentScaleSequence?.Kill();
					_currentScaleSequence = DOTween.Sequence();
					// Tweens the model to a uniform scale over 0.35 s with a bounce ease, and
					// OnComplete snaps it exactly to that scale; for example, 0.5 ends at (0.5,
					// 0.5, 0.5).
					_currentScaleSequence.Append(handControllerModelHandler.transform.DOScale(value, 0.35f))
						.SetEase(Ease.OutBounce).OnComplete(() =>
						{
							handControllerModelHandler.transform.localScale = Vector3.one * value;
							_currentScaleSequence = null;
						}).OnKill(() =>
						{
							// When the sequence is killed, the field is cleared only if
							// DoTweenHelpers allows event processing at that moment.
							if (DoTweenHelpers.CanProcessEvent())
							{
								_currentScaleSequence = null;
							}
						});
				}
			}

			public void KillControllerSequence(ControllerType controllerType, bool complete = false)
			{
				// With complete set to true, DOTween jumps the tween to its end state before
				// killing it.
				_currentScaleSequence?.Kill(complete);
			}

			public void CompleteControllerSequence(ControllerType controllerType, bool withCallbacks = true)
			{
				_currentScaleSequence?.Complete(withCallbacks);
			}

			private HandControllerModelHandler _handControllerModelHandler;

			public HandControllerModelHandler handControllerModelHandler
			{
				get
				{
					// The handler is looked up again whenever the cached one is destroyed or
					// unset, and the search includes inactive children.
					if (IGameObjectHelper.IsDestroyed(_handControllerModelHandler))
					{
						_handControllerModelHandler = trackedController.GetComponentInChildren<HandControllerModelHandler>(true);
					}

					return _handControllerModelHandler;
				}
			}

			public VisualRay(Side side) : base(side)
			{
			}
		}

		#endregion Nested

		#region Constants

		private const int __JSON_VERSION = 5;
		public override int jsonUserVersion => __JSON_VERSION;
		#endregion Constants

		#region Exposed in editor

		[SerializeField]
		private VisualRay _right = new VisualRay(Side.Right);

		[SerializeField]
		private VisualRay _left = new VisualRay(Side.Left);
		#endregion Exposed in editor

		#region Properties
		public override IUserVisualRay right => _right;
		public override IUserVisualRay left => _left;

		public override Camera mainCamera => _camera;
		/// <summary>
		/// Takes the head's horizontal position and the rig's height, so the result sits on the
		/// rig's floor directly under the head.
		/// </summary>
		public override Vector3 footPosition => new Vector3(head.transform.position.x, transform.position.y, head.transform.position.z);
		public override Quaternion orientation => mainCamera.transform.rotation;
		public override float viewMaxDistance
		{
			get => mainCamera.farClipPlane;
			set => mainCamera.farClipPlane = value;
		}

		/// <summary>
		/// Camera height relative to the rig origin, taken from its local y.
		/// </summary>
		public override float realHeight => mainCamera.transform.localPosition.y ;
        #endregion Properties

        #region Private 

        private Camera _camera;
	    /// <summary>
	    /// Fixed buffer for StepBack; SphereCastNonAlloc reports at most 10 hits and drops the
	    /// rest.
	    /// </summary>
	    private RaycastHit[] _stepBackResults = new RaycastHit[10];
		#endregion Private 

		#region Blink
		/// <summary>
		/// Stays null until DoUpdate finds the help HUD; being non-null also shows that
		/// HighlightButtons has already been subscribed to.
		/// </summary>
		private BlinkingElements _blinkingInputs;
		#endregion Blink

		#region Public and override methods

		public override int userType => Application.platform == RuntimePlatform.Android ? 3 : 1;
		public override IEnumerator StartInit()
		{
			// The camera is found before base.StartInit runs, so mainCamera is usable from then
			// on.
			_camera = GetComponentInChildren<Camera>();
			yield return base.StartInit();
			
			GlobalOpenXRUserSettings.OnSettingsChanged += OnOpenXRUserSettingsChanged;
			// Called once directly so the current settings take effect without waiting for a
			// change event.
			OnOpenXRUserSettingsChanged();
			
			OculusDebugToolsCLI.SendCommands(OculusDebugToolsCLI.DISABLE_ASW);
		}

        /// <summary>
        /// The signature matches the settings-changed event; key and value are ignored, and the
        /// model and ray anchors are refreshed from the loaded settings.
        /// </summary>
        private void OnOpenXRUserSettingsChanged(string key = null, object value = null)
        {
            (input as OpenXRInputs).ChangeControllerModel((ControllerType)XREnvironment.loadedSettings.headsetType);
			
			UpdateRayOrigins();
		}


		protected override JSONNode SaveCurrentSettingsToJSON()
		{
			var root = base.SaveCurrentSettingsToJSON();
			// LoadCurrentSettingsFromJSON reads back this same key.
			root["openXRUserSettings"] = JSONSettings.SaveToJSON(null, typeof(GlobalOpenXRUserSettings), true);
			return root;
		}

		protected override void LoadCurrentSettingsFromJSON(JSONNode settingsNode)
		{
			base.LoadCurrentSettingsFromJSON(settingsNode);
			
			JSONSettings.LoadFromJSON(settingsNode["openXRUserSettings"], typeof(GlobalOpenXRUserSettings));
		}

		#region Blink
		private void HighlightControllerButtons(string[] buttons)
        {
            OpenXRInputs inputs = input as OpenXRInputs;
            int count = 0;
            // Each request first stops and clears the previous blinking, so only the latest set of
            // buttons blinks.
            _blinkingInputs.StopBlink();
            _blinkingInputs.Clear();
            if (buttons != null)
            {
				for (int i = 0; i < buttons.Length; i++)
				{
					// Names that do not parse as a ButtonID are skipped, and transforms are taken
					// from the left controller model only.
					if (Enum.TryParse<ButtonID>(buttons[i], out var ID))
					{
						_blinkingInputs.AddElement(inputs.leftControllerModel.GetButtonTransform(ID).gameObject, ZALRAZOColors.interactBlue, true);
						count++;
					}
				}
            }
        }


		#endregion

		protected override void DoUpdate()
		{
			base.DoUpdate();
			if (asyncInitDone)
			{
				// The subscription happens in the first frame the HUD panel exists; from the next
				// frame on, Blink runs instead.
				if (_blinkingInputs == null)
				{
					var helper = UserHUD.instance.GetHUDPanel<UserHelpHUD>();
					if (!IGameObjectHelper.IsDestroyed(helper))
					{
						helper.HighlightButtons += HighlightControllerButtons;
						_blinkingInputs = new BlinkingElements();
                    }
				}
				else
				{
					_blinkingInputs.Blink();
				}
			}
		}
		public override void OnDestroy()
		{
			// Removes the handler from the static event so a destroyed user is no longer called.
			GlobalOpenXRUserSettings.OnSettingsChanged -= OnOpenXRUserSettingsChanged;
			base.OnDestroy();
		}

		protected override void UpdateVisualRay(IUserVisualRay visualRay)
		{
			var device = GetDevice(visualRay.side);
			var ray = GetRay(visualRay.side, device.raycastPass);
			// At 60 fps this is about 0.133, so the ray's forward moves roughly 13% of the way
			// toward the target each frame; Lerp clamps values above 1.
			float smoothTime = Time.deltaTime * 8.0f;
			visualRay.ray.transform.position = ray.origin;
			visualRay.ray.transform.forward = Vector3.Lerp(visualRay.ray.transform.forward, ray.direction, smoothTime);
			float distance;
			Quaternion rotateLook;
			Vector3 offset;
			// On a hit, the pointer faces out along the surface normal and sits at 0.995 of the
			// ray length, just in front of the surface. Without a hit, the device distance is used
			// and the pointer faces back along the ray.
			if (device.activeHit.collider)
			{
				distance = Vector3.Distance(visualRay.ray.transform.position, device.activeHit.point);
				rotateLook = Quaternion.LookRotation(device.activeHit.normal, Vector3.up);
				offset = 0.995f * visualRay.ray.transform.localScale.z * visualRay.ray.transform.forward;
			}
			else
			{
				distance = device.distance;
				rotateLook = Quaternion.LookRotation(-visualRay.ray.transform.forward, Vector3.up);
				offset = visualRay.ray.transform.localScale.z * visualRay.ray.transform.forward;
			}

			// The ray is stretched along its local z to the chosen distance, while x and y stay at
			// 1.
			visualRay.ray.transform.localScale = new Vector3(1f, 1f, distance);
			visualRay.ray.pointerRenderer.transform.SetPositionAndRotation(visualRay.ray.transform.position, rotateLook);
			visualRay.ray.pointerRenderer.transform.Translate(offset, Space.World);
			visualRay.grab.UpdateGrabRadius(device.grab.radius);
        }

		public override void Rotate(Vector3 axis, float angle)
		{
			// Rotates the whole rig around the body position, so the body stays in place while the
			// view turns.
			transform.RotateAround(body.transform.position, axis, angle);
		}

		protected override bool CheckLicenseSystem()
		{
			return true;
		}
		#endregion Public and override methods

		#region Protected and private methods
		public override void Fade(float duration, Color color)
		{
			// The Fade component is added to the camera the first time it is needed and reused
			// after that.
			_camera.gameObject.GetComponentOrAdd<ZALRAZO.Unity.Fade>().Execute(duration);
		}

		private void UpdateRayOrigins()
		{
			// Nothing is updated when input is not OpenXRInputs, and each side is skipped when its
			// anchor is null.
			OpenXRInputs inputs = input as OpenXRInputs;
			if (inputs != null)
			{
				Transform anchor = inputs.GetRayOffsetAnchor(Side.Left);
				if (anchor != null)
				{
					_leftDirection.position = anchor.position;
				}
				
				anchor = inputs.GetRayOffsetAnchor(Side.Right);
				if (anchor != null)
				{
					_rightDirection.position = anchor.position;
				}
			}
		}
		#endregion Protected and private methods
		#region Public

		internal void StepBack()
		{
			// Target: the rig origin moved one unit against the head's horizontal facing. The cast
			// runs from the head toward that point.
			Vector3 flatForward = new Vector3(head.transform.forward.x, 0, head.transform.forward.z).normalized;
			Vector3 pos = transform.position - flatForward;
			Vector3 movingDir = pos - head.transform.position;
			// The cast reaches 1.1 times the distance to the target so it also catches surfaces
			// slightly beyond it.
			int resultLength = Physics.SphereCastNonAlloc(new Ray(head.transform.position, movingDir.normalized), playerSettings.radius, _stepBackResults, movingDir.magnitude * 1.1f);

			bool walkable = false;
			if (resultLength > 0)
			{

				// Hits are sorted nearest first. An active wall stops the scan and forbids the
				// move, even when a walkable floor came before it. Hits at distance 0, which
				// overlap the start, are ignored.
				PhysicsUtils.SortRaycastHitsByDistance(ref _stepBackResults, resultLength);
				for (int i = 0; i < resultLength; i++)
				{
					var hit = _stepBackResults[i];
					if (hit.distance > 0)
					{
						if (hit.collider.TryGetComponent<IUserWall>(out var wall))
						{
							if (wall.active)
							{
								walkable = false;
								break;
							}
						}
						else if (hit.collider.TryGetComponent<IUserFloor>(out var floor)
						         && floor.active && floor.isWalkable)
						{
							walkable = true;
						}
					}
				}
			}

			if (walkable)
			{
				// The step uses the active navigation's teleport duration.
				TeleportTo(pos, (activeNavigation as NavigationBase).teleportDuration, null,
					Teleport.Type.ActiveBack, null, true);
			}
		}
		#endregion Public
	}
}
