using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	// A tool that grabs itself, as the project's tool targets derive from TargetDeviceGrab.
	public class GrabbedTool : TargetDeviceGrab<DeviceHandler> { }

	[Collection("PlayerLoop")]
	public class GrabTests : IDisposable
	{
		public GrabTests() { PlayerLoop.Reset(); PlayerLoop.frameDelta = 0.1f; }
		public void Dispose() { PlayerLoop.Reset(); }

		[Fact]
		public void DeviceGrabsAndReleasesAGrabable()
		{
			// NotifyManager and AudioManager exist before the user starts.
			NotifyManager.GetOrCreateInstance(true);
			PlayerLoop.CreateSceneObject(typeof(AudioManager));
			ClassicUser user = PlayerLoop.CreateSceneObject(typeof(ClassicUser), typeof(ClassicInputs), typeof(ClassicNavigation)).GetComponent<ClassicUser>();
			foreach (string name in new[] { "DeviceDefaultRight", "DeviceDefaultLeft" }) // the rig prefab's default hand devices
				new GameObject(name, typeof(DeviceDefault)).transform.SetParent(user.anchors.devices.transform, false);
			user.AwakeInit();
			user.StartCoroutine(user.StartInit());
			// Waits at most 50 frames for the user's init.
			for (int i = 0; i < 50 && !user.initDone; i++) PlayerLoop.RunFrame();
			NotifyManager.SendMessage(user, "user_change", true);
			UserHUD hud = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<GameObject>("UserHUD").WaitForCompletion()).GetComponent<UserHUD>(); // the rig's HUD
			hud.StartCoroutine(hud.AsyncInit());
			IUserDevice hand = user.rightDevice;
			// The tool is its own device handler, so grabbing it makes it the hand's device.
			GameObject tool = PlayerLoop.CreateSceneObject(typeof(DeviceHandler), typeof(GrabbedTool));
			GrabbedTool target = tool.GetComponent<GrabbedTool>();
			PlayerLoop.RunFrames(3);
			IGrabable grabable = target.grabable;

			Assert.True(grabable.Grab(target, hand, true));
			PlayerLoop.RunFrames(15);
			// While held, the tool replaces the hand's device and is parented to the right hand.
			Assert.Same(tool.GetComponent<DeviceHandler>(), user.rightDevice);
			Assert.Same(user.GetHand(Side.Right).transform, tool.transform.parent);

			Assert.True(grabable.StoreOrRelease(target));
			// Releasing restores the original device and leaves the tool with no parent.
			Assert.Same(hand, user.rightDevice);
			Assert.Null(tool.transform.parent);
		}
	}
}
