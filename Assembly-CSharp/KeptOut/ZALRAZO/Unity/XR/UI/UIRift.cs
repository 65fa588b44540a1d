/*
 * Rift variant of the headset panel. It adds a dropdown that switches the controller model type on
 * every XR controller under the active user.
 */
namespace ZALRAZO.Unity.XR.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	using ZALRAZO.Unity.Validator;
	using ZALRAZO.Unity.XR;

	public class UIRift : UIHeadset
	{
		[SerializeField, Required] private Transform _headsetTypeTransform = null;

			private ITextMeshProDropdown_Wrapper _headsetType = null;

		

		protected override void Init()
		{
			base.Init();
		
			// Unlike the forward dropdown, this one is looked up on the transform itself, not on
			// its children.
			_headsetType = this._headsetTypeTransform.GetComponent<ITextMeshProDropdown_Wrapper>();

			XRController xrHeadset = NotifyManager.instance.activeUser.transform.GetComponentInChildren<XRController>(true);
			// The index is the controller type value minus one. For example, a type with value 2
			// selects index 1, and the listener adds the one back.
			_headsetType.value = (int)xrHeadset.activeControllerType - 1;
			_headsetType.onValueChanged.AddListener((int val) =>
			{
				XRController[] xrcList = NotifyManager.instance.activeUser.transform.GetComponentsInChildren<XRController>(true);
				for (int ixrc = 0; ixrc < xrcList.Length; ixrc++)
				{
					bool isVisible = NotifyManager.instance.activeUser.GetControllerVisible(xrcList[ixrc].side);
					xrcList[ixrc].activeControllerType = (UserBase.ControllerType)(val + 1);
					// Each controller's visibility is read before SetupController and restored
					// after it.
					xrcList[ixrc].SetupController();
					NotifyManager.instance.activeUser.SetControllerVisible(xrcList[ixrc].side, isVisible);
				}
			});
		}
	}
}
