using System;
using System.IO;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using Xunit;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// These tests replace Console.Out, so they must not run in parallel with other console users.
	/// </summary>
	[Collection("Console")]
	public class LoggerTests
	{
		/// <summary>
		/// The old writer comes back even if the action throws. CRLF becomes LF so the expected
		/// strings match on every platform.
		/// </summary>
		internal static string Capture(Action action)
		{
			TextWriter old = Console.Out;
			var sw = new StringWriter();
			Console.SetOut(sw);
			try { action(); }
			finally { Console.SetOut(old); }
			return sw.ToString().Replace("\r\n", "\n");
		}

		[Fact]
		public void ConsoleLoggerWritesChannelHeaderAndHonoursEnabled()
		{
			// Through ILogger: the [Conditional] methods are dropped at call sites that do not define LOG_INFO.
			ILogger logger = new ConsoleLogger("NET");
			string text = Capture(() =>
			{
				logger.Info("plain {braces}");
				logger.Warn("value {0}", 42);
				logger.indentLevel = 2;
				logger.Error("deep");
				logger.enabled = false;
				logger.Info("hidden");
				logger.Exception(new Exception(), "hidden too");
			});
			// With no arguments the braces are printed as is. indentLevel 2 gives four spaces
			// after [ERROR]. Nothing is written once enabled is false.
			Assert.Equal("[NET] plain {braces}\n[NET] [WARNING]value 42\n[NET] [ERROR]    deep\n", text);
		}

		[Fact]
		public void ConsoleLoggerPrintsTheExceptionAfterItsMessage()
		{
			ILogger logger = new ConsoleLogger("NET");
			string text = Capture(() => logger.Exception(new InvalidOperationException("disk gone"), "saving"));
			Assert.StartsWith("[NET] [EXCEPTION]saving\n", text);
			Assert.Contains("System.InvalidOperationException: disk gone", text);
		}

		[Fact]
		public void CustomLoggerForwardsNothingWhenDisabled()
		{
			var lines = new System.Collections.Generic.List<string>();
			ILogger logger = new CustomLogger("CUSTOM", (f, p) => lines.Add(f), (f, p) => lines.Add(f), (f, p) => lines.Add(f), e => lines.Add(e.Message));
			logger.Info("shown");
			logger.enabled = false;
			logger.Info("hidden");
			logger.Warn("hidden");
			logger.Error("hidden");
			logger.Exception(new Exception("hidden"), "hidden");
			Assert.Equal(new[] { "shown" }, lines);
		}

		[Fact]
		public void FileLoggerWritesOnlyWhenEnabled()
		{
			ILogger logger = new FileLogger("FILECH");
			// The file logger writes to a .log file named after the app domain, and every test run
			// shares that file.
			string file = Path.ChangeExtension(AppDomain.CurrentDomain.FriendlyName, ".log");
			// A fresh marker tells this run's lines apart from earlier ones in the shared file.
			string marker = Guid.NewGuid().ToString("N");
			// Capture keeps anything the logger echoes to the console out of the test output.
			Capture(() =>
			{
				logger.Info("on {0}", marker);
				logger.enabled = false;
				logger.Info("off {0}", marker);
			});
			string content;
			// FileShare.ReadWrite lets the test read the file while the logger may still have it
			// open.
			using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = new StreamReader(fs))
				content = reader.ReadToEnd();
			Assert.Contains("[FILECH] on " + marker, content);
			Assert.DoesNotContain("off " + marker, content);
		}

		[Fact]
		public void FileLoggerWritesTheExceptionIntoTheFile()
		{
			ILogger logger = new FileLogger("FILEEX");
			string file = Path.ChangeExtension(AppDomain.CurrentDomain.FriendlyName, ".log");
			string marker = Guid.NewGuid().ToString("N");
			Capture(() => logger.Exception(new InvalidOperationException(marker), "saving"));
			string content;
			using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = new StreamReader(fs))
				content = reader.ReadToEnd();
			Assert.Contains("System.InvalidOperationException: " + marker, content);
		}

		[Fact]
		public void LoggingFindsLoggerTypeByNameAndCachesByChannel()
		{
			// Logger types are found by their short class name. An unknown name gives null.
			Assert.Equal(typeof(ConsoleLogger), Implementator.GetTypeImplementing(typeof(ILogger), "ConsoleLogger"));
			Assert.Null(Implementator.GetTypeImplementing(typeof(ILogger), "NoSuchLogger"));

			ILogging logging = Implementator.Get<ILogging>();
			Assert.IsType<Logging>(logging);
			// Get<ILogging> returns the same instance every time.
			Assert.Same(logging, Implementator.Get<ILogging>());

			ILogger first = logging.Get("ConsoleLogger", "CACHED_CHANNEL");
			Assert.IsType<ConsoleLogger>(first);
			Assert.Equal("CACHED_CHANNEL", first.name);
			// A later call for the same channel returns the cached logger whatever type it names.
			Assert.Same(first, logging.Get("FileLogger", "CACHED_CHANNEL"));
		}
	}
}
