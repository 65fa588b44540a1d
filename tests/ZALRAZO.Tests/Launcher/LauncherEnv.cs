using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Launcher;
using ZALRAZO.Odoo;
using ZALRAZO.Odoo.License;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Launcher
{
	/// <summary>
	/// A fresh ZALRAZO folder per test, the content server the launcher's settings name (Addressables/ZALRAZOPaths.json),
	/// and the sign-in server pointed at a closed loopback port.
	/// </summary>
	public class LauncherEnv : IDisposable
	{
		class Host : MonoBehaviour { }

		static HttpListener s_Server;
		public readonly string root = Path.Combine(Path.GetTempPath(), "zalrazo-launcher-" + Guid.NewGuid().ToString("N"));

		public LauncherEnv()
		{
			PlayerLoop.Reset();
			Directory.CreateDirectory(root);
			XREnvironment.loadedSettings.zalrazoRootFolder = root;
			XREnvironment.loadedSettings.applicationDataFolder = root;
			typeof(PathEx).GetField("_allUsersRootPath", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, root);
			OdooLinks.urlBase = "http://127.0.0.1:9";
			LauncherStatic.skipInternetCheckWhenLoading = false;
			LauncherStatic.applicationCustomData = new ApplicationCustomData();
			LauncherStatic.favorites.Clear();
			LicensesActivation.Reset();
			Run(LauncherStatic.CheckInternetConnection());
			if (s_Server == null && !LauncherStatic.isZALRAZOSupportReachable)
			{
				s_Server = ContentServer.Start(new Uri(ZALRAZOPaths.zalrazoServer).Port);
				Run(LauncherStatic.CheckInternetConnection());
			}
		}

		public void Dispose()
		{
			PlayerLoop.Reset();
			try { Directory.Delete(root, true); } catch (IOException) { }
		}

		/// <summary>Runs a coroutine of the launcher through the player's frames until it ends.</summary>
		public static void Run(IEnumerator routine, double seconds = 20)
		{
			bool done = false;
			new GameObject("host").AddComponent<Host>().StartCoroutine(Then(routine, () => done = true));
			RunUntil(() => done, seconds);
		}

		public static void RunUntil(Func<bool> done, double seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				PlayerLoop.RunFrame();
				Thread.Sleep(10);
			}
		}

		/// <summary>Nothing above the control keeps a user from seeing and clicking it.</summary>
		public static void AssertShown(Component control)
		{
			Assert.True(control.gameObject.activeInHierarchy);
			for (Transform t = control.transform; t != null; t = t.parent)
			{
				Assert.False(t.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled, t.name);
				Assert.False(t.GetComponent<GraphicRaycaster>() is GraphicRaycaster raycaster && !raycaster.enabled, t.name);
				Assert.False(t.GetComponent<CanvasGroup>() is CanvasGroup group && (group.alpha < 0.01f || !group.interactable || !group.blocksRaycasts), t.name);
			}
		}

		static IEnumerator Then(IEnumerator routine, Action done)
		{
			yield return routine;
			done();
		}

		/// <summary>The content server's catalogue, as the launcher caches it.</summary>
		public void CacheCatalogue()
		{
			bool done = false;
			_ = ZALRAZO.Core.Utils.Network.Network.GetFileTask(new ZALRAZO.Core.Utils.Network.Network.URLData(LauncherPaths.appCustomData), LauncherStatic.applicationCustomDataFile, s => done = true);
			RunUntil(() => done);
		}

		/// <summary>Installs an application of the content server as the installer leaves it: its folder under the target.</summary>
		public string Install(string target, string reference, string version = null)
		{
			string folder = Path.Combine(XREnvironment.appRootPath, target, reference);
			Directory.CreateDirectory(folder);
			string source = Path.Combine(AppContext.BaseDirectory, "www", "app-v2", "Classic", reference);
			foreach (string file in Directory.GetFiles(source))
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
			if (version != null)
			{
				string manifest = Path.Combine(folder, "manifest.json");
				File.WriteAllText(manifest, File.ReadAllText(manifest).Replace("1.1.0", version));
			}
			return folder;
		}

		public static ManifestsManager LoadManifests()
		{
			var manifests = new ManifestsManager(text => { });
			Run(manifests.Init());
			return manifests;
		}
	}
}
