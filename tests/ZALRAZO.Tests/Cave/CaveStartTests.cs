using System;
using System.Linq;
using System.Reflection;
using CaveDevices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Launcher;
using ZALRAZO.Launcher.Cave.UI;
using ZALRAZO.Launcher.UI;
using ZALRAZO.Tests.Launcher;
using ZALRAZO.Unity.XR;
using PowerStatus = ZALRAZO.PJLink.Commands.PowerCommand.PowerStatus;

namespace ZALRAZO.Tests.Cave
{
	[Collection("PlayerLoop")]
	public class CaveStartTests : LauncherEnv, IDisposable
	{
		public new void Dispose()
		{
			SceneManager.scenesInBuild.Clear();
			OverlayCaveScreen.instances.Clear();
			Screen.SetResolution(1920, 1080, false);
			XREnvironment.IsCAVE();
			base.Dispose();
		}

		[Fact]
		public void LauncherSceneOnACaveScreenBringsUpTheCaveAndPollsTheProjectors()
		{
			string[] ids = { "left", "front", "right", "down" };
			PJLinkProjector[] devices = ids.Select(id => new PJLinkProjector { name = id }).ToArray();
			try
			{
				// The settings file names the projectors; the screen is a CAVE's desktop.
				LauncherOptionsSettings.projectorIPs.Clear();
				for (int i = 0; i < ids.Length; i++) LauncherOptionsSettings.projectorIPs[ids[i]] = devices[i].address;
				LauncherSettingsFile.Save();
				LauncherOptionsSettings.projectorIPs.Clear();
				Screen.SetResolution(7680, 1080, true);

				// The launcher scene as the Player builds it.
				var scenes = ((string name, Action build)[])Assembly.Load("Player").GetType("Program").GetField("Scenes", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
				SceneManager.scenesInBuild.AddRange(scenes);
				PlayerLoop.RunInitializers(typeof(LauncherRoot).Assembly, true);
				SceneManager.LoadNow("Launcher", 1, LoadSceneMode.Single);
				PlayerLoop.RunInitializers(typeof(LauncherRoot).Assembly, false);

				Assert.True(XREnvironment.isCave);
				Assert.Equal(5, OverlayCaveScreen.instances.Count);
				ProjectorsPopup popup = null;
				RunUntil(() => LauncherRoot.instance.asyncInitDone && !AsyncInitializerManager.instance.needInit && (popup = LauncherRoot.GetPopupFromType<ProjectorsPopup>()).projectors.projectors.All(p => p.name == p.id), 60);
				Assert.All(popup.projectors.projectors, p => Assert.Equal(p.id, p.name));
				Assert.All(popup.projectors.projectors, p => Assert.Equal(PowerStatus.Off, p.powerStatus));
			}
			finally
			{
				foreach (PJLinkProjector d in devices) d.Dispose();
			}
		}
	}
}
