using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using CaveDevices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Launcher;
using ZALRAZO.Launcher.Cave;
using ZALRAZO.Launcher.Cave.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using PowerStatus = ZALRAZO.PJLink.Commands.PowerCommand.PowerStatus;

namespace ZALRAZO.Tests.Cave
{
	/// <summary>
	/// This class shares the PlayerLoop collection with the launcher tests, so it never runs
	/// alongside them while they hold the CAVE resolution.
	/// </summary>
	[Collection("PlayerLoop")]
	public class ProjectorsTests : IDisposable
	{
		/// <summary>
		/// PlayerLoop is reset first. IsCAVE must run after SetResolution, because it decides from
		/// the resolution just set.
		/// </summary>
		public ProjectorsTests()
		{
			PlayerLoop.Reset();
			// A desktop wider than 6000 pixels is a CAVE.
			Screen.SetResolution(7680, 1080, true);
			XREnvironment.IsCAVE();
		}

		/// <summary>
		/// Restores a windowed 1920x1080 and re-runs IsCAVE, so later tests do not inherit CAVE
		/// mode.
		/// </summary>
		public void Dispose()
		{
			PlayerLoop.Reset();
			Screen.SetResolution(1920, 1080, false);
			XREnvironment.IsCAVE();
		}

		/// <summary>
		/// Runs one frame every 20 ms until done is true or the time is up (15 seconds by default).
		/// It returns quietly on timeout, so the caller's asserts are what fail.
		/// </summary>
		internal static void RunUntil(Func<bool> done, double seconds = 15)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!done() && clock.Elapsed.TotalSeconds < seconds)
			{
				PlayerLoop.RunFrame();
				Thread.Sleep(20);
			}
		}

		internal static T Field<T>(object o, string name)
		{
			// If no private instance field has that name, GetField returns null and the GetValue
			// call throws a NullReferenceException.
			return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		// The projectors as ProjectorsPopup sets them up: their addresses come from the settings.
		static Projectors CreateProjectors(params string[] ids)
		{
			Projectors projectors = new GameObject("Projectors").AddComponent<Projectors>();
			foreach (string id in ids)
				projectors.projectors.Add(new Projector { id = id, ip = LauncherOptionsSettings.projectorIPs[id] });
			// Init runs only after every projector has been added.
			projectors.Init();
			return projectors;
		}

		// A projector's row as the UIProjector prefab makes it.
		static UIProjector CreateUIProjector(Projector projector)
		{
			// WaitForCompletion blocks until the prefab has loaded, so the test needs no frames
			// for it.
			GameObject prefab = Addressables.LoadAssetAsync<GameObject>("UIProjector").WaitForCompletion();
			UIProjector ui = UnityEngine.Object.Instantiate(prefab).GetComponent<UIProjector>();
			ui.Init(projector);
			return ui;
		}

		[Fact]
		public void PowersTwoProjectorsOnAndOffAndReadsTheirStateBack()
		{
			using (PJLinkProjector front = new PJLinkProjector())
			using (PJLinkProjector left = new PJLinkProjector())
			{
				LauncherOptionsSettings.projectorIPs["front"] = front.address;
				LauncherOptionsSettings.projectorIPs["left"] = left.address;
				Projectors projectors = CreateProjectors("front", "left");
				Assert.False(projectors.IsAllProjectorsOn());

				projectors.PowerOnAll();
				RunUntil(projectors.IsAllProjectorsOn);
				Assert.True(projectors.IsAllProjectorsOn());
				// The fake device stores 1 after a power-on command and 0 after a power-off
				// command.
				Assert.Equal(1, front.power);
				Assert.Equal(1, left.power);

				projectors.PowerOffAll();
				RunUntil(() => projectors.projectors.TrueForAll(p => p.powerStatus == PowerStatus.Off));
				Assert.All(projectors.projectors, p => Assert.Equal(PowerStatus.Off, p.powerStatus));
				Assert.Equal(0, front.power);
				Assert.Equal(0, left.power);
			}
		}

		[Fact]
		public void ADisabledFirstProjectorDoesNotHideAnOffOne()
		{
			Projectors projectors = new GameObject("Projectors").AddComponent<Projectors>();
			// A Disable entry comes first, so the check must go on past it and still catch the Off
			// one after it.
			projectors.projectors.Add(new Projector { id = "left", powerStatus = PowerStatus.Disable });
			projectors.projectors.Add(new Projector { id = "front", powerStatus = PowerStatus.Off });
			Assert.False(projectors.IsAllProjectorsOn());
		}

		[Fact]
		public void RefusedOrUnreachableProjectorStaysInError()
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			// The listener is stopped right after it gets a port from the system, so connecting to
			// that port is refused.
			int closedPort = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			// This device asks for a password the projector never supplies, so its commands fail.
			using (PJLinkProjector locked = new PJLinkProjector { askPassword = true })
			{
				LauncherOptionsSettings.projectorIPs["right"] = locked.address;
				LauncherOptionsSettings.projectorIPs["down"] = "127.0.0.1:" + closedPort;
				Projectors projectors = CreateProjectors("right", "down");

				projectors.PowerOnAll();
				// Waits until both projectors have finished their power-on query and their PJLink
				// link reports ready.
				RunUntil(() => projectors.projectors.TrueForAll(p => !p.powerOnQuery && p.pjLink.ready));

				Assert.All(projectors.projectors, p => Assert.False(p.powerOnQuery));
				Assert.All(projectors.projectors, p => Assert.Equal(PowerStatus.Error, p.powerStatus));
				Assert.False(projectors.IsAllProjectorsOn());
				Assert.Equal(0, locked.power);

				// Its row shows it off, with power on still offered.
				UIProjector ui = CreateUIProjector(projectors.projectors[0]);
				// DoUpdate rebuilds the row from the projector's Error state.
				ui.DoUpdate();
				Assert.False(Field<GameObject>(ui, "_poweredOn").activeSelf);
				Assert.True(Field<Button>(ui, "_powerOnButton").interactable);
				Assert.False(Field<Button>(ui, "_powerOffButton").interactable);
			}
		}

		[Fact]
		public void EditedProjectorIpIsSavedInTheSettings()
		{
			Projector projector = new Projector { id = "cap", ip = "127.0.0.1" };
			UIProjector ui = CreateUIProjector(projector);
			ITextMeshProInputField_Wrapper ipField = Field<UnityEngine.Object>(ui, "_ipInputField") as ITextMeshProInputField_Wrapper;
			Button validate = Field<Button>(ui, "_validateIPButton");
			Assert.Equal("127.0.0.1", ipField.text);

			ipField.text = "127.0.0.3";
			validate.onClick.Invoke();
			Assert.Equal("127.0.0.3", projector.ip);
			Assert.Equal("127.0.0.3", LauncherOptionsSettings.projectorIPs["cap"]);
			// The edit is written to e-spaceZALRAZO_settings.json under the all-users root, not
			// only kept in memory.
			string saved = File.ReadAllText(PathEx.CombineAndNormalize(PathEx.allUsersRootPath, "e-spaceZALRAZO_settings.json"));
			Assert.Contains("127.0.0.3", saved);

			// An address that is not an IP is refused and nothing changes.
			ipField.text = "projector.local";
			// "projector.local" is a host name and not an IP, so validating it must leave both the
			// projector and the settings unchanged.
			validate.onClick.Invoke();
			Assert.Equal("127.0.0.3", projector.ip);
			Assert.Equal("127.0.0.3", LauncherOptionsSettings.projectorIPs["cap"]);
		}
	}
}
