using System.Collections;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity.Validator;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.UI;
using UnityEngine.InputSystem;

namespace ZALRAZO.Unity.XR
{
	/// <summary>
	/// User HUD for mono screen app.
	/// </summary>
	public sealed class ClassicUser : UserBase
	{
		private const int __JSON_VERSION = 5;

		/// <summary>
		/// Class holding the visual ray of the classic HUD, which is just a crosshair in the center of the screen.
		/// </summary>
		[System.Serializable] public class VisualRay : VisualRayBase
		{
			[SerializeField] ClassicRayData _classicRayData;

			public override RayData ray => _classicRayData;

			public VisualRay(Side side) : base(side)
			{
			}
		}

		/// <summary>
		/// Class holding the definition and appearance of the classic ray.
		/// </summary>
		[System.Serializable] public class ClassicRayData : RayData
		{
			[SerializeField, Required] Image _crosshair;

			public override Color color { get => _crosshair.color; set => _crosshair.color = value; }
		}

		/// <summary>
		/// The main camera of the scene.
		/// </summary>
		public Camera camera;

		[SerializeField] VisualRay _ray;

		public override int jsonUserVersion => __JSON_VERSION;

		public override int userType
		{
			get
			{
				// The WebGL player reports a different user type from other platforms.
				if (Application.platform == RuntimePlatform.WebGLPlayer)
					return 4;

				return UserType.Classic;
			}
		}

		public override IUserVisualRay right { get { return _ray; } }
		public override IUserVisualRay left { get { return _ray; } }

		public override bool useGrab { get { return false; } }
		public override bool useClick { get { return true; } }

		public override IEnumerator StartInit()
		{
			yield return base.StartInit();

			// Disable left controller in the input (avoid input errors)
			input.left.active = false;
			// Enable the right controller in the input (in case it was disabled).
			input.right.active = true;

			// Click distance is scaled on both devices. OnDeviceChangedCallback reapplies it
			// because a newly swapped device would otherwise keep its own factor.
			leftDevice.click.distanceFactor = 1.5f;
			rightDevice.click.distanceFactor = 1.5f;


			var worldInputModule = xrPlayer.GetComponentInChildren<WorldInputModule>(true);
			if (!IGameObjectHelper.IsComponentDestroyed(worldInputModule))
				worldInputModule.handleWorldScroll = true;

			// Subscribed only after base init, so device swaps during base initialisation are not
			// adjusted here.
			OnDeviceChanged += OnDeviceChangedCallback;
		}

		private void OnDeviceChangedCallback(IUserDevice oldDevice, IUserDevice newDevice)
		{
			if (!IGameObjectHelper.IsDestroyed(newDevice))
				newDevice.click.distanceFactor = 1.5f;
		}

		protected override bool CheckLicenseSystem()
		{
			return true;
		}

		protected override void UpdateVisualRay(IUserVisualRay visualRay)
		{
			// nothing to do in the classical interface
		}

		Vector3 _mousePosition;

		Vector3 mousePosition
		{
			get
			{
				// Reads Mouse.current on every access; this throws a NullReferenceException when
				// no mouse is connected.
				_mousePosition = Mouse.current.position.value;
				return _mousePosition;
			}
		}

		public override void Rotate(Vector3 axis, float angle)
		{
			transform.RotateAround(transform.position, axis, angle);
		}

		public override Ray GetRay(Side side = Side.Right, RaycastPass pass = RaycastPass.WorldInput)
		{
			return GetRay(out float offset, side, pass);
		}

		/// <summary>
		/// Gets the ray of the user starting from the HMD, passing through the mouse position
		/// </summary>
		/// <param name="offset">The [not used] offset of the ray</param>
		/// <param name="side">The [not used] side of the user</param>
		/// <param name="pass">The [not use] raycast pass of the ray</param>
		public Ray GetRay(out float offset, Side side = Side.Right, RaycastPass pass = RaycastPass.WorldInput)
		{
			offset = 0;
			return mainCamera.ScreenPointToRay(mousePosition);
		}

		public override void Fade(float duration, Color color)
		{
			mainCamera.gameObject.GetComponentOrAdd<Fade>().Execute(duration);
		}

		/// <summary>
		/// Horizontal position follows the camera while the height stays at the user root, giving a
		/// point on the floor under the view.
		/// </summary>
		public override Vector3 footPosition => new Vector3(
			camera.transform.position.x,
			transform.position.y,
			camera.transform.position.z
		);

		public override Quaternion orientation { get { return mainCamera.transform.rotation; } }

		public override Camera mainCamera { get { return camera; } }

		public override float viewMaxDistance
		{
			get => mainCamera.farClipPlane;
			set => mainCamera.farClipPlane = value;
		}

		class MenuLockState
		{
			public bool locked { get; set; }
			public bool inputLocked { get; set; }
			public bool navigationLocked { get; set; }
		}

		readonly MenuLockState _menuLockState = new MenuLockState();

		/// <summary>
		/// Opening the menu saves the current lock states, then locks everything. Closing restores
		/// the saved states instead of unlocking, so locks set before the menu opened survive.
		/// Setting true twice in a row would overwrite the saved states with the locked ones.
		/// </summary>
		public override bool mainMenuView
		{
			get => UIClassicView.instance.visible;
			set
			{
				Cursor.visible = value;
				Cursor.lockState = value ? CursorLockMode.None : CursorLockMode.Locked;

				if (!value)
				{
					locked = _menuLockState.locked;
					input.locked = _menuLockState.inputLocked;
					activeNavigation.locked = _menuLockState.navigationLocked;
				}
				else
				{
					_menuLockState.locked = locked;
					_menuLockState.inputLocked = input.locked;
					_menuLockState.navigationLocked = activeNavigation.locked;

					locked = value;
					input.locked = value;
					activeNavigation.locked = value;
				}

				if (value)
				{
					// Time is frozen while the menu is open; the view's Show runs no tween, so it
					// appears at once.
					Time.timeScale = 0.0f;
					UIClassicView.instance.Show();
				}
				else
				{
					Time.timeScale = 1.0f;
					UIClassicView.instance.Hide(true);
				}
			}
		}

		protected override void DoUpdate()
		{
			base.DoUpdate();

			// Tab navigation and cursor handling run only while the menu is open and async init is
			// done.
			if (mainMenuView && asyncInitDone)
			{
				UIUtils.ProcessTabFieldSwitch();
				CursorManager.ProcessCursor();
			}
		}

		protected override JSONNode SaveCurrentSettingsToJSON()
		{
			var json = base.SaveCurrentSettingsToJSON();

			// Classic settings go under their own key. LoadCurrentSettingsFromJSON reads the same
			// key, so both must be renamed together.
			json["classicUserSettings"] = JSONSettings.SaveToJSON(null, typeof(GlobalClassicUserSettings), true);

			return json;
		}

		protected override void LoadCurrentSettingsFromJSON(JSONNode settingsNode)
		{
			base.LoadCurrentSettingsFromJSON(settingsNode);

			JSONSettings.LoadFromJSON(settingsNode["classicUserSettings"], typeof(GlobalClassicUserSettings));
		}
	}
}
