/*
 * Runs an external debug command-line tool as a hidden child process, sends it commands over
 * standard input and passes its output to the XR logger. SendCommands does nothing when the
 * executable is missing. Otherwise it starts the process with all three streams redirected, writes
 * each argument as one line, and then writes "exit". The Exited handler closes the process and
 * clears the shared static field. Logging uses a logger that is looked up on first use, and Log
 * calls in this file are compiled in because DEBUG_XR is defined here.
 */
#define DEBUG_XR

using ZALRAZO.Unity;
using ZALRAZO.Utils.Log;
using System.Diagnostics;
using System.IO;
using ILogger = ZALRAZO.Utils.Log.ILogger;
using ILogging = ZALRAZO.Utils.Log.ILogging;

namespace ZALRAZO.Unity.XR
{
	//https://developer.oculus.com/documentation/native/android/mobile-debugging-tools-cli/

	public static class OculusDebugToolsCLI
	{
		const string PATH = @"C:\Program Files\Oculus\Support\oculus-diagnostics\OculusDebugToolCLI.exe";

		public const string HELP = "help";
		public const string DISABLE_ASW = "server:asw.Off"; //used for latency reprojection
		public const string ENABLE_ASW = "server:asw.Auto"; //returns default if disabled

		static Process _currentProcess;

		public static void SendCommands(params string[] arguments)
		{
			if (File.Exists(PATH))
			{
				Log("Path exists");

				_currentProcess = new Process();
				// Without EnableRaisingEvents the Exited handler below would never be called, and
				// the process would never be closed.
				_currentProcess.EnableRaisingEvents = true;
				_currentProcess.OutputDataReceived += OutputDataReceived;
				_currentProcess.ErrorDataReceived += ErrorDataReceived;
				_currentProcess.Exited += Exited;

				_currentProcess.StartInfo.FileName = PATH;
				_currentProcess.StartInfo.UseShellExecute = false; //must be disabled to allow stdin use
				_currentProcess.StartInfo.RedirectStandardInput = true;  //use stdin
				_currentProcess.StartInfo.RedirectStandardOutput = true;
				_currentProcess.StartInfo.RedirectStandardError = true;
				_currentProcess.StartInfo.CreateNoWindow = true;

				_currentProcess.Start();

				// Reads start only after Start and run asynchronously, so each output or error
				// line reaches the handlers below without blocking this method.
				_currentProcess.BeginErrorReadLine();
				_currentProcess.BeginOutputReadLine();

				for (int i = 0; i < arguments.Length; i++)
				{
					Log(arguments[i]);
					_currentProcess.StandardInput.WriteLine(arguments[i]);
				}

				// Writing "exit" after the commands asks the tool to end, which then raises
				// Exited.
				Log("exit");
				//exit
				_currentProcess.StandardInput.WriteLine("exit");
			}
		}

		static void OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Data))
			{
				Log("[OVR DebugTools]: {0}", e.Data);
			}
		}

		static void ErrorDataReceived(object sender, DataReceivedEventArgs e)
		{
			if (!string.IsNullOrEmpty(e.Data))
			{
				Log("[OVR DebugTools]: {0}", e.Data);
			}
		}

		static void Exited(object sender, System.EventArgs e)
		{
			// Exited reports the process that raised the event.
			var process = (Process)sender;
			Log("[OVR DebugTools]: Process exited with code {0}", process.ExitCode.ToString());

			// The comparison clears the field only when it still holds this process, so a later
			// SendCommands process is not dropped when an earlier one exits.
			process.Close();
			if (_currentProcess == process)
				_currentProcess = null;
		}

		//----------------------------------------------------
		// The follow methods cannot be in debug builds only library, else the .dll attempts to find unity included debug library-

		public static ILogger logger
		{
			get
			{
				// If no ILogging implementation is registered, _logger stays null and the lookup
				// is tried again on the next access, which is why Log uses ?.
				if (_logger == null)
				{
					var logging = ZALRAZO.Utils.Implementator.Get<ILogging>();
					if (logging != null)
						_logger = logging.Get("UnityLogger", "XR");
				}
				return _logger;
			}
		}

		static ILogger _logger;

		[System.Diagnostics.Conditional("DEBUG_XR")]
		public static void Log(string format, params object[] paramList)
		{
			logger?.Info(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_XR")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}
	}

}
