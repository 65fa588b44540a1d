using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.XR;

using Unity;
using ZALRAZO.Utils.JSON;
using Unity.Validator;
using DG.Tweening;
using UI.Util;

#if (UNITY_ANDROID || UNITY_IOS)
using DG.Tweening.Core.Easing;
using UnityEngine.Rendering;
#endif

using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.Log;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR
{
	public abstract class HeadsetUser : UserBase
	{
		[Required]
		public Camera camera;
		protected List<XRNodeState> _nodeStates = new List<XRNodeState>();

		public VisualRay right = new VisualRay(Side.right);
		public VisualRay left = new VisualRay(Side.left);
		class HeadsetNames
		{
			public string deviceName;
			public string headsetType;
		}

		static Dictionary<XRUser, List<HeadsetNames>> _headsetNames = new Dictionary<XRUser, List<HeadsetNames>>(10);
		internal override void AwakeInit()
		{
			if (_headsetNames != null)
				_headsetNames.Clear();
			else
				_headsetNames = new Dictionary<XRUser, List<HeadsetNames>>();
			
			ReadHeadsetFile();
			base.AwakeInit();

            base.right = this.right;
            base.left = this.left;
        }

		internal override IEnumerator StartInit()
		{
			yield return base.StartInit();

			List<InputDevice> inputDevices = new List<InputDevice>();
			InputDevices.GetDevices(inputDevices);

			foreach (var device in inputDevices)
			{
				Debug.Log(string.Format("Device found with name '{0}' and role '{1}'", device.name, device.characteristics.ToString()));
			}

			List<XRInputSubsystem> xRInputSubsystems = new List<XRInputSubsystem>();
			SubsystemManager.GetInstances(xRInputSubsystems);
			for (int i = 0; i < xRInputSubsystems.Count; i++)
			{
				xRInputSubsystems[i].TrySetTrackingOriginMode(TrackingOriginModeFlags.Floor);
			}

			collaborativeView = true;
		}

		protected override void DoRenderApplicationLicenseState(bool valid)
		{
			if (blur == null)
			{
				blur = mainCamera.gameObject.GetComponentOrAdd<ImageEffects.BlurOptimized>();
				blur.downsample = 0;
				blur.blurSize = 0.0f;
				blur.blurIterations = 1;
				blur.blurShader = Pool<Shader>.Get("Hidden/ZALRAZO/FastBlur", typeof(ShaderPool));
			}

			if (valid)
			{
				blur.enabled = false;
			}
			else
			{
				blur.enabled = true;
				DOVirtual.Float(0.0f, 6, 5, tweenValue =>
				{
					blur.blurSize = tweenValue;
				});

			}
		}

		public override float realHeight => camera.transform.localPosition.y;

		ImageEffects.BlurOptimized blur;

		protected override void DoUpdate()
		{
			base.DoUpdate();

			InputTracking.GetNodeStates(_nodeStates);
			foreach (var node in _nodeStates)
			{
				switch (node.nodeType)
				{
					case XRNode.Head:
						if (node.TryGetPosition(out var leftEyePosition))
							camera.transform.localPosition = leftEyePosition;
						if (node.TryGetRotation(out var leftEyeOrientation))
							camera.transform.localRotation = leftEyeOrientation.normalized;
						break;
					case XRNode.LeftHand:
						if (node.TryGetPosition(out var leftPosition))
						{
							left.trackedController.transform.localPosition = leftPosition;
						}
						if (node.TryGetRotation(out var leftOrientation))
							left.trackedController.transform.localRotation = leftOrientation.normalized;
						break;
					case XRNode.RightHand:
						if (node.TryGetPosition(out var rightPosition))
							right.trackedController.transform.localPosition = rightPosition;
						if (node.TryGetRotation(out var rightOrientation))
							right.trackedController.transform.localRotation = rightOrientation.normalized;
						break;
				}
			}

			UpdateWand(right);
			UpdateWand(left);
		}
		protected void UpdateWand(VisualRay visual)
		{
			var device = GetDevice(visual.side);
			var wandRay = GetRay(visual.side, device.raycastPass);

			visual.ray.transform.position = wandRay.origin;
			visual.ray.transform.forward = wandRay.direction;

			if (device.activeHit.collider)
			{
				visual.ray.transform.localScale = new Vector3(1, 1, device.activeHit.distance / 2);
			}
			else
			{
				float distance = device.distance / 2;
				if (distance == float.PositiveInfinity)
				{
					distance = float.MaxValue;
				}

				visual.ray.transform.localScale = new Vector3(1, 1, distance);
			}

			visual.grab.UpdateGrabRadius(device.grab.radius);
		}

		[System.Serializable]
		public class VisualRay : VisualRayBase
		{
			public VisualRay(Side side) : base(side)
			{

			}

			[System.Serializable]
			public class MeshControllerData
			{
				[Required]
				public GameObject meshController;
				[Required]
				public ControllerType controllerID;
			}

			Dictionary<ControllerType, Sequence> _controllerScaleSequences = new Dictionary<ControllerType, Sequence>(4);

			[Required]
			public GameObject trackedController;
            public ControllerType controllerType { get; set; }
            [SerializeField]
            [Required]
            XRController _xrController;

            public override bool controllerVisible
			{
				set
				{
					base.controllerVisible = value;

					var allControllers = _xrController.GetController(controllerType);
					allControllers?.gameObject.SetActive(_controllerVisible);
				}
    		}

			public override float controllerScale
			{
				set
				{
					base.controllerScale = value;

					var activeController = _xrController.GetController(controllerType);

                    if (activeController != null)
					{
						Sequence controllerSequence;
						if (_controllerScaleSequences.TryGetValue(controllerType, out controllerSequence))
						{
							controllerSequence?.Kill();
							controllerSequence = DOTween.Sequence();
							controllerSequence.Append(activeController.transform.DOScale(value, 0.35f)).SetEase(Ease.OutBounce);
						}
						else
						{
							controllerSequence = DOTween.Sequence();
							controllerSequence.Append(activeController.transform.DOScale(value, 0.35f)).SetEase(Ease.OutBounce);
							_controllerScaleSequences.Add(controllerType, controllerSequence);
						}

						controllerSequence.OnComplete(() =>
						{
							activeController.transform.localScale = Vector3.one * value;
							_controllerScaleSequences[controllerType] = null;
						});
						controllerSequence.OnKill(() =>
						{
							_controllerScaleSequences[controllerType] = null;
						});
					}
				}
			}

			public void KillControllerSequence(ControllerType controllerType, bool complete = false)
			{
				if (_controllerScaleSequences.TryGetValue(controllerType, out var sequence))
					sequence?.Kill(complete);
			}
			public void CompleteControllerSequence(ControllerType controllerType, bool withCallbacks = true)
			{
				if (_controllerScaleSequences.TryGetValue(controllerType, out var sequence))
					sequence?.Complete(withCallbacks);
			}
		}

		protected HeadsetUser() : base() { }

		void ReadHeadsetFile()
		{
			var headsetNames = LongPathEx.Combine(XREnvironment.appExePath, "headsetNames.json");

			if (LongPathEx.FileExists(headsetNames))
			{
				var headsetsArray = JSON.Parse(LongPathEx.ReadAllText(headsetNames))["headsets"].AsArray;
				for (int headsetIndex = 0; headsetIndex < headsetsArray.count; headsetIndex++)
				{
					JSONNode headset = headsetsArray[headsetIndex].AsObject;
					if (System.Enum.TryParse<XRUser>(headset["user"].value, out var userType)) {
						JSONNode names = headset["names"].AsArray;
						List<HeadsetNames> headsetNameList = new List<HeadsetNames>(names.count);

						for (int nameIndex = 0; nameIndex < names.count; nameIndex++) {
							JSONNode name = names[nameIndex].AsObject;
							HeadsetNames hName = new HeadsetNames {
								deviceName = name["deviceName"].value,
								headsetType = name["headsetType"].value
							};

							headsetNameList.Add(hName);
						}

						_headsetNames.Add(userType, headsetNameList);
					}					
				}
			}
			else
				Debug.LogError("Unable to load headsetNames.json");
		}

		public static string GetHeadsetTypeFromHeadsetName(XRUser user, string deviceName)
		{
			string headsetType = string.Empty;
			if (_headsetNames.TryGetValue(user, out var names))
			{
				for (int i = 0; i < names.Count; i++)
				{
					if (names[i].deviceName == deviceName)
					{
						headsetType = names[i].headsetType;
						break;
					}
				}
			}

			return headsetType;
		}

		public override JSONNode SaveToJSON()
		{
			var node = base.SaveToJSON();
			node["inputMapping"].AsInt = (int)input.mapping;
			node["navigation"].AsInt = (int)activeNavigation.navigationType;

			return node;
		}

		public override void LoadFromJSON(JSONNode node)
		{
			base.LoadFromJSON(node);
			input.mapping = (Mapping)node["inputMapping"].AsInt;
			(activeNavigation as ClassicNavigation).navigationType = (Navigation.Type)node["navigation"].AsInt;
		}

		public override void Rotate(Vector3 axis, float angle)
		{
			transform.RotateAround(body.transform.position, axis, angle);
		}

		public override Vector3 footPosition => new Vector3(head.transform.position.x, transform.position.y, head.transform.position.z);

		public override Quaternion orientation => mainCamera.transform.rotation;

		public override Camera mainCamera => camera;

		public override float viewMaxDistance { get => mainCamera.farClipPlane; set => mainCamera.farClipPlane = value; }

		public override bool collaborativeView { get => !XRSettings.showDeviceView; set => XRSettings.showDeviceView = !value; }
	}

}
