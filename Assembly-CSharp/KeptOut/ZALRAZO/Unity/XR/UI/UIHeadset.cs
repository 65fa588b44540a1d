/*
 * Settings panel for headset navigation. It binds toggles and a dropdown to the active user's
 * HeadsetNavigation. The panel initializes only when its subclass matches the user type: Vive with
 * UIVive, Rift with UIRift. This happens at Start, when an active-user change message arrives, or
 * from OnLoadSettings. A non-matching panel hides itself once a user is assigned. While
 * OnLoadSettings pushes values into the controls, the inherited loading flag stops the listeners
 * from writing back into navigation.
 */
namespace ZALRAZO.Unity.XR.UI
{
	using System.Linq;
	using UnityEngine;
	using UnityEngine.UI;
    using ZALRAZO.Unity;
	using ZALRAZO.Unity.Validator;
	using ZALRAZO.Unity.XR;

	public class UIHeadset : UISettings
	{
		#region Declarations

		[Header("Navigation")]
		public Toggle classicNavigationToggle;
		public Toggle teleportationNavigationToggle;
		public Toggle flyingNavigationToggle;

		[Header("Rotation")]
		public Toggle rotationAllowedToggle;

		[Header("Forward")]
		[SerializeField, Required] private Transform _forwardTypeTransform = null;
		/// <summary>
		/// Found lazily by Init or SettingUpNavigation, whichever runs first, and filled only once.
		/// </summary>
		private ITextMeshProDropdown_Wrapper _forwardType = null;

		[SerializeField, Required] private GameObject _teleportationContent = null;
		[SerializeField, Required] private GameObject _translationContent = null;

		private UIContextMenu _contextMenu = null;

		#endregion


		#region Private Variables

		HeadsetUser user = null;
		/// <summary>
		/// Null when there is no user or when the user's active navigation is not a
		/// HeadsetNavigation. Every handler checks for this.
		/// </summary>
		private HeadsetNavigation navigation
		{
			get
			{
				if (user != null && user.activeNavigation != null && user.activeNavigation is HeadsetNavigation)
				{
					return user.activeNavigation as HeadsetNavigation;
				}
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Keeps Init from running twice and registering the listeners again.
		/// </summary>
		private bool _initDone = false;

		protected virtual void Init()
		{
			_initDone = true;
			_contextMenu = GetComponentInParent<UIContextMenu>();

			if (_forwardType == null)
			{
				_forwardType = this._forwardTypeTransform.GetComponentInChildren<ITextMeshProDropdown_Wrapper>();

				_forwardType.ClearOptions();
				// The dropdown index is cast directly to and from ForwardDirection, so the key
				// order of these options must follow that enum.
				_forwardType.AddOptions(NavigationBase.navigationTypeLabels.OrderBy(x => x.Key).Select(x => x.Value).ToList());
			}
			if (navigation != null)
			{
				_forwardType.value = (int)navigation.forwardDirection;
			}

			// Only a toggle turning on acts. When SettingUpNavigation turns the others off, they
			// fire with false and are ignored.
			this.classicNavigationToggle.onValueChanged.AddListener((value) => {
				if (loading == false && navigation != null && value == true)
				{
					navigation.navigationType = XR.Navigation.Type.Default;
					_teleportationContent.SetActive(false);
					_translationContent.SetActive(true);
					_contextMenu.RebuildLayout();
				}
			});
			this.teleportationNavigationToggle.onValueChanged.AddListener((value) => {
				if (loading == false && navigation != null && value == true)
				{
					navigation.navigationType = XR.Navigation.Type.Teleportation;
					_teleportationContent.SetActive(true);
					_translationContent.SetActive(false);
					_contextMenu.RebuildLayout();
				}
			});
			this.flyingNavigationToggle.onValueChanged.AddListener((value) => {
				if (loading == false && navigation != null && value == true)
				{
					navigation.navigationType = XR.Navigation.Type.Flying;
					_teleportationContent.SetActive(false);
					_translationContent.SetActive(false);
					_contextMenu.RebuildLayout();
				}
			});

			// Unlike the navigation toggles, this one writes on both true and false.
			this.rotationAllowedToggle.onValueChanged.AddListener((value) => {
				if (loading == false && navigation != null)
				{
					navigation.rotationAllowed = value;
				}
			});

			this._forwardType.onValueChanged.AddListener((value) => {
				if (loading == false && user != null && navigation != null)
				{
					XR.Navigation.ForwardDirection forwardDirection = (XR.Navigation.ForwardDirection)value;

					navigation.forwardDirection = forwardDirection;
				}
			});
		}

		private void Start()
		{
			// Without an active user, the panel waits for the active_user_change message instead.
			if (NotifyManager.instance.activeUser == null)
			{
				NotifyManager.instance.OnMessage += OnMessage;
			}
			else if (!_initDone)
			{
				if (NotifyManager.instance.activeUser is ViveUser && this is UIVive ||
				   NotifyManager.instance.activeUser is RiftUser && this is UIRift)
				{
					Init();
				}
			}
		}

		private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
		{
			if (message == "active_user_change" && sender is NotifyManager)
			{

				if (NotifyManager.instance.activeUser is ViveUser && this is UIVive ||
				   NotifyManager.instance.activeUser is RiftUser && this is UIRift)
				{
					if (!this._initDone)
					{
						Init();
					}
				}
				else
				{
					if (NotifyManager.isActiveUserAssigned)
					{
						// Removes this panel from the inherited instances collection, so it stops
						// being a target for settings.
						instances?.Remove(this);
						gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// Returns true only when the sender is a matching headset user. Loading stays true while
		/// the user, Init and controls are set up. It is cleared afterwards, so these steps write
		/// nothing back into navigation.
		/// </summary>
		public override bool OnLoadSettings(object sender)
		{
			bool wasHandled = false;

			if (sender is XR.HeadsetUser)
			{
				loading = true;

				if (sender is ViveUser && this is UIVive)
				{
					user = sender as ViveUser;

					if (!this._initDone)
					{
						Init();
					}

					gameObject.SetActive(true);
					SettingUpNavigation();
					wasHandled = true;
				}
				else if (sender is RiftUser && this is UIRift)
				{
					user = sender as RiftUser;

					if (!this._initDone)
					{
						Init();
					}

					gameObject.SetActive(true);
					SettingUpNavigation();
					wasHandled = true;
				}

				loading = false;
			}
			return wasHandled;
		}

		private void SettingUpNavigation()
		{
			// Leaves the controls untouched when there is no HeadsetNavigation.
			if (navigation)
			{
				switch (navigation.navigationType)
				{					
					case ZALRAZO.Unity.XR.Navigation.Type.Default:
						// When called from OnClickReset, loading is false, so turning this toggle
						// on fires its listener. That listener sets the same navigation type again
						// and rebuilds the layout.
						this.classicNavigationToggle.isOn = true;
						this.teleportationNavigationToggle.isOn = false;
						this.flyingNavigationToggle.isOn = false;
						this._teleportationContent.SetActive(false);
						this._translationContent.SetActive(true);
						this._contextMenu.RebuildLayout();
					break;

					case ZALRAZO.Unity.XR.Navigation.Type.Teleportation:
						this.teleportationNavigationToggle.isOn = true;
						this.classicNavigationToggle.isOn = false;
						this.flyingNavigationToggle.isOn = false;
						this._teleportationContent.SetActive(true);
						this._translationContent.SetActive(false);
						this._contextMenu.RebuildLayout();
					break;

					case ZALRAZO.Unity.XR.Navigation.Type.Flying:
						this.flyingNavigationToggle.isOn = true;
						this.classicNavigationToggle.isOn = false;
						this.teleportationNavigationToggle.isOn = false;
						this._teleportationContent.SetActive(false);
						this._translationContent.SetActive(false);
						this._contextMenu.RebuildLayout();
					break;
				}
				this.rotationAllowedToggle.isOn = navigation.rotationAllowed;

				if (_forwardType == null)
				{
					_forwardType = this._forwardTypeTransform.GetComponentInChildren<ITextMeshProDropdown_Wrapper>();

					_forwardType.ClearOptions();
					_forwardType.AddOptions(NavigationBase.navigationTypeLabels.OrderBy(x => x.Key).Select(x => x.Value).ToList());
				}
				_forwardType.value = (int)navigation.forwardDirection;
			}
		}

		/// <summary>
		/// Restores teleportation, no free rotation and a head-based forward direction, then
		/// mirrors these values into the controls.
		/// </summary>
		public override void OnClickReset()
		{
			if (navigation == null)
			{
				return;
			}
			navigation.navigationType = ZALRAZO.Unity.XR.Navigation.Type.Teleportation;
			navigation.rotationAllowed = false;
			navigation.forwardDirection = XR.Navigation.ForwardDirection.Head;

			SettingUpNavigation();
		}
	}
}
