using System;
using System.IO;
using System.Reflection;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using Xunit;

namespace ZALRAZO.Tests.CoreUnity
{
	/// <summary>
	/// Console output is captured, so tests sharing the console run one at a time.
	/// </summary>
	[Collection("Console")]
	public class UnityLoggerTests
	{
		[Fact]
		public void ChannelsAreSwitchedBeforeTheSceneAndWriteThroughTheUnityLog()
		{
			// RuntimeInitialize is private and is invoked as the engine would before the scene. It
			// enables XR and leaves NPC disabled.
			typeof(UnityLoggerControl).GetMethod("RuntimeInitialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			// Marking the test thread as the main thread keeps the thread id out of its messages.
			PlayMode.InitMainThreadID();
			ILogging logging = Implementator.Get<ILogging>();
			ILogger xr = logging.Get("UnityLogger", "XR");
			ILogger npc = logging.Get("UnityLogger", "NPC");
			Assert.IsType<UnityLogger>(xr);
			Assert.True(xr.enabled);
			Assert.False(npc.enabled);

			string text = ZALRAZO.Tests.Core.LoggerTests.Capture(() =>
			{
				xr.Info("door {0} opened", 3);
				npc.Info("npc hidden");
				xr.indentLevel = 1;
				xr.Warn("first deeper");
				xr.Warn("second deeper");
				xr.indentLevel = 0;
			});
			// Arguments are formatted into the text, and each message ends with a newline.
			Assert.Contains("[XR] door 3 opened\n", text);
			Assert.DoesNotContain("npc hidden", text);
			// The first message after going deeper opens the branch (┏━), the next ones continue it (┣━).
			Assert.Contains("[XR] [WARNING] ┏━ first deeper", text);
			Assert.Contains("[XR] [WARNING] ┣━ second deeper", text);
		}

		[Fact]
		public void MessagesWithoutArgumentsAreWrittenAsTheyAre()
		{
			PlayMode.InitMainThreadID();
			ILogger logger = new UnityLogger("JSON");
			string text = ZALRAZO.Tests.Core.LoggerTests.Capture(() =>
			{
				// Messages without arguments skip formatting. The braces print as they are, and
				// "{0}" does not throw FormatException.
				logger.Info("{\"door\":3}");
				logger.Warn("{}");
				logger.Error("{0}");
			});
			Assert.Contains("[JSON] {\"door\":3}\n", text);
			Assert.Contains("[JSON] [WARNING]{}", text);
			Assert.Contains("[JSON] [ERROR]{0}", text);
		}

		[Fact]
		public void OffMainThreadMessagesCarryTheThreadId()
		{
			PlayMode.InitMainThreadID();
			ILogger logger = new UnityLogger("THREADED");
			string text = ZALRAZO.Tests.Core.LoggerTests.Capture(() =>
			{
				var t = new System.Threading.Thread(() => logger.Info("from worker"));
				t.Start();
				t.Join();
			});
			// Messages from any thread other than the main one carry "Ⓣ:" and the thread's id.
			Assert.Matches(@"\[THREADED\] Ⓣ:\d+ from worker", text);
		}
	}
}
