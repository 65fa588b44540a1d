// The Unity stand-in's engine state (objects, frames, time) is global, so the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZALRAZO.Tests
{
	static class TestRun
	{
		/// <summary>The machine's &lt;CommonApplicationData&gt;/ZALRAZO is left alone: for the whole run PathEx's root is a temporary folder.</summary>
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void UseATemporaryZALRAZOFolder()
		{
			string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zalrazo-tests-" + System.Guid.NewGuid().ToString("N"));
			typeof(ZALRAZO.Core.Utils.IO.PathEx).GetField("_allUsersRootPath", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, root);
			System.AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { System.IO.Directory.Delete(root, true); } catch (System.IO.IOException) { } };
		}
	}
}
