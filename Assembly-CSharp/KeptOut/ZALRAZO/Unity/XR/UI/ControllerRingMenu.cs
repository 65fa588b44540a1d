/*
 * Hand-held ring menu that owns three submenus and shows or hides itself on request. Init passes
 * the shared teleport request event to each submenu and starts the menu hidden. SwitchHideShow
 * flips visibility and, when shown, moves the menu's parent onto one of the active user's hands.
 * Every frame while visible, Update turns that parent to face away from the user's head through
 * the rotation filter. The click handlers only open the matching submenu.
 */
namespace ZALRAZO.Unity.XR.UI
{
	using UnityEngine;
	using ZALRAZO.Unity.Validator;
	using ZALRAZO.Unity.XR;

    public class ControllerRingMenu : MonoBehaviour
	{
		public EmptyEvent RequestTeleportToUIArea;

		[SerializeField, Required] private ControllerRingSubMenu _applicationSubMenu = null;
		[SerializeField, Required] private ControllerRingSubMenu _activitySubMenu = null;
		[SerializeField, Required] private ControllerRingSubMenu _settingsSubMenu = null;
		[SerializeField, Required] private RotationFilter _rotationFilter = null;

		/// <summary>
		/// Must run before SwitchHideShow. It ends with the menu inactive, so the first toggle
		/// shows it.
		/// </summary>
		public void Init()
		{
            _applicationSubMenu.Init(this.RequestTeleportToUIArea);
            _activitySubMenu.Init(this.RequestTeleportToUIArea);
            _settingsSubMenu.Init(this.RequestTeleportToUIArea);
			gameObject.SetActive(false);
		}

		public void SwitchHideShow()
		{
			// The check below reads activeInHierarchy after the toggle, so it sees the new state.
			gameObject.SetActive(!gameObject.activeInHierarchy);
			if (gameObject.activeInHierarchy)
			{
				// Locked the controller
				IUserDevice deviceL = XR.NotifyManager.instance.activeUser.leftDevice;
				IUserDevice deviceR = XR.NotifyManager.instance.activeUser.rightDevice;
				// Only the hand whose device is a DeviceDefault receives the menu, and the left
				// hand wins when both are.
				if (deviceL is DeviceDefault)
				{
					this.transform.parent.SetParent(XR.NotifyManager.instance.activeUser.leftHand.transform);
					// Zeroing localPosition after SetParent snaps the menu onto the hand instead
					// of keeping its old world offset.
					this.transform.parent.localPosition = Vector3.zero;
				}
				else if (deviceR is DeviceDefault)
				{
					this.transform.parent.SetParent(XR.NotifyManager.instance.activeUser.rightHand.transform);
					this.transform.parent.localPosition = Vector3.zero;
				}
				else // Nothing for default... hmmmmm
				{
					// The fallback uses the same left-hand placement as the first branch.
					this.transform.parent.SetParent(XR.NotifyManager.instance.activeUser.leftHand.transform);
					this.transform.parent.localPosition = Vector3.zero;
				}
			}
            // These run on both show and hide, so every submenu is closed and the rotation filter
            // is reset on each toggle.
            _applicationSubMenu.Hide();
            _activitySubMenu.Hide();
            _settingsSubMenu.Hide();
            _rotationFilter.Reset();
		}

		private void Update()
		{
			if (gameObject.activeInHierarchy && XR.NotifyManager.isActiveUserAssigned)
			{
				// Negating head-minus-menu gives the direction from the head to the menu. The
				// forward axis points away from the viewer, with the head's up as up.
				Quaternion lookForward = Quaternion.LookRotation(-(XR.NotifyManager.instance.activeUser.head.transform.position - this.transform.parent.position).normalized, XR.NotifyManager.instance.activeUser.head.transform.up);

				this.transform.parent.rotation = _rotationFilter.Update(lookForward);
			}
		}

		public void OnClickApplicationMenu()
		{
			_applicationSubMenu.Show();
		}
		public void OnClickActivityMenu()
		{
			_activitySubMenu.Show();
		}
		public void OnClickSettingsMenu()
		{
			_settingsSubMenu.Show();
		}
	}
}
