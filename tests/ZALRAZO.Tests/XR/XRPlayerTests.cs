using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Tests.XR
{
	[Collection("PlayerLoop")]
	public class XRPlayerTests : IDisposable
	{
		public XRPlayerTests() { PlayerLoop.Reset(); PlayerLoop.frameDelta = 0.1f; }
		public void Dispose() { SceneManager.scenesInBuild.Clear(); PlayerLoop.Reset(); }

		internal static void Set(object o, string field, object value) => o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, value);

		[Fact]
		public void PlayerSpawnsTheRigOfItsConfiguredUser()
		{
			XRPlayer player = null;
			GameObject sceneUser = null;
			SceneManager.scenesInBuild.Add(("XR", (Action)(() => {
				PlayerLoop.CreateSceneObject(typeof(AsyncInitializerManager));
				PrefabPool pool = PlayerLoop.CreateSceneObject(typeof(PrefabPool)).GetComponent<PrefabPool>();
				GameObject rig = PlayerLoop.CreateSceneObject(typeof(ClassicUser), typeof(ClassicInputs), typeof(ClassicNavigation));
				GameObject canvas = PlayerLoop.CreateSceneObject(typeof(UICanvas), typeof(RectTransform));
				rig.name = "ClassicUser"; canvas.name = "Classic_UICanvas";
				rig.SetActive(false); canvas.SetActive(false);
				pool.items.Add(rig); pool.items.Add(canvas);
				GameObject root = new GameObject("Player");
				root.SetActive(false); // the scene's serialized values are in place before Awake
				sceneUser = new GameObject("User", typeof(OpenXRUser), typeof(OpenXRInputs));
				sceneUser.transform.SetParent(root.transform);
				player = root.AddComponent<XRPlayer>();
				Set(player, "_currentUser", sceneUser);
				PlayerLoop.FillSerializedFields(player);
				player.settings.user = XRUser.Classic;
			})));

			SceneManager.LoadNow("XR", 0, LoadSceneMode.Single);
			player.gameObject.SetActive(true);

			ClassicUser user = player.GetIUser() as ClassicUser;
			Assert.NotNull(user);
			Assert.Same(player.transform, user.transform.parent);
			Assert.Same(player.devicesAnchor, user.anchors.devices);
			Assert.NotNull(player.ui.canvas);
			PlayerLoop.RunFrame();
			Assert.True(sceneUser == null); // the scene's other user is replaced
		}
	}
}
