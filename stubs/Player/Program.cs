// Stand-in for the Unity player: runs the [RuntimeInitializeOnLoadMethod] methods, builds the start scene, runs frames until Application.Quit or a limit.
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	// The scenes in build order: name -> builder of its root objects (PlayerLoop.CreateSceneObject(typeof(...))). Scene 0 starts.
	static readonly (string name, Action build)[] Scenes =
	{
	};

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
