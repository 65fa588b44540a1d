// Stand-in for the Unity player: runs the [RuntimeInitializeOnLoadMethod] methods, builds the start scene, runs frames until Application.Quit or a limit.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	// The scenes in build order: name -> builder of its root objects (PlayerLoop.CreateSceneObject(typeof(...))). Scene 0 starts.
	static readonly (string name, Action build)[] Scenes =
	{
		("Intro", () => PlayerLoop.CreateSceneObject(typeof(ZALRAZO.Unity.Corporate.IntroManager))),
		("Launcher", BuildLauncher),
	};

	// The launcher scene: loader, async init manager, messages, input, tooltips, and LauncherRoot's canvas with the parts it looks up.
	static void BuildLauncher()
	{
		foreach (string root in new[] { "ZALRAZO.Core.Unity.AsyncInit.AsyncInitializerManager", "ZALRAZO.Unity.XR.NotifyManager", "UnityEngine.EventSystems.EventSystem", "ZALRAZO.Unity.UI.UIHighlightInformationPopupManager" })
			if (Find(root) != null) PlayerLoop.CreateSceneObject(Find(root));
		Component loader = PlayerLoop.CreateSceneObject(Find("ZALRAZO.Unity.XR.SimpleSceneLoader")).GetComponent(Find("ZALRAZO.Unity.XR.SimpleSceneLoader"));
		loader.GetType().BaseType.BaseType.GetField("isMaster", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(loader, true);
		FieldInfo screen = loader.GetType().BaseType.GetField("_loadingScreen", BindingFlags.Instance | BindingFlags.NonPublic);
		UnityEngine.Object.DestroyImmediate(((Component)screen.GetValue(loader)).gameObject);
		screen.SetValue(loader, UnityEngine.Object.Instantiate(UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>("LauncherLoadingScreen").WaitForCompletion(), loader.transform).GetComponent(screen.FieldType));
		GameObject launcher = PlayerLoop.CreateSceneObject(Find("ZALRAZO.Launcher.UI.LauncherRoot"), typeof(RectTransform), typeof(Canvas), Find("ZALRAZO.Unity.XR.UI.UIStretchToParent"));
		// LauncherRoot sits in the scene's screen-sized canvas; its CAVE part instantiates the "CaveScreens" prefab beside it.
		GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
		((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
		launcher.transform.SetParent(canvas.transform, false);
		object cave = Find("ZALRAZO.Launcher.UI.LauncherRoot").GetField("_launcherRootCave", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(launcher.GetComponent(Find("ZALRAZO.Launcher.UI.LauncherRoot")));
		FieldInfo caveScreens = cave.GetType().GetField("_caveScreensPrefab", BindingFlags.Instance | BindingFlags.NonPublic);
		UnityEngine.Object.DestroyImmediate((GameObject)caveScreens.GetValue(cave));
		caveScreens.SetValue(cave, UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>("CaveScreens").WaitForCompletion());
		foreach (string[] part in new[] { new[] { "ZALRAZO.Launcher.UI.LauncherHeader" }, new[] { "ZALRAZO.Launcher.UI.LauncherMainUI", "UnityEngine.UI.ManualScrollRect" },
			new[] { "ZALRAZO.Launcher.LauncherTagsManager" }, new[] { "ZALRAZO.Launcher.UI.LauncherNews" }, new[] { "ZALRAZO.Launcher.UI.LauncherDarkColorMode" }, new[] { "ZALRAZO.Launcher.PartnershipManager" } })
		{
			// A part shipped as an Addressables prefab (address = class name) is built from it, else from its class alone.
			string address = part[0].Substring(part[0].LastIndexOf('.') + 1);
			if (UnityEngine.AddressableAssets.Addressables.LoadResourceLocationsAsync(address).WaitForCompletion().Count > 0)
				UnityEngine.Object.Instantiate(UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion(), launcher.transform);
			else
				PlayerLoop.CreateSceneObject(Find(part[0]), new[] { typeof(RectTransform) }.Concat(part.Skip(1).Select(Find).Where(t => t != null)).ToArray()).transform.SetParent(launcher.transform, false);
		}
	}

	static Type Find(string name) => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);

	static int Main(string[] args)
	{
		int frames = -1;
		double seconds = -1;
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--frames") frames = int.Parse(args[++i], CultureInfo.InvariantCulture);
			else if (args[i] == "--seconds") seconds = double.Parse(args[++i], CultureInfo.InvariantCulture);
		}
		SceneManager.scenesInBuild.AddRange(Scenes);
		Assembly program = Assembly.Load("Assembly-CSharp");
		PlayerLoop.RunInitializers(program, true);
		if (Scenes.Length > 0) SceneManager.LoadNow(Scenes[0].name, 0, LoadSceneMode.Single);
		PlayerLoop.RunInitializers(program, false);
		for (int frame = 0; !PlayerLoop.quitRequested && frame != frames && (seconds < 0 || Time.realtimeSinceStartup < seconds); frame++)
		{
			PlayerLoop.RunFrame();
			Thread.Sleep(15);
		}
		PlayerLoop.Shutdown();
		return 0;
	}
}
