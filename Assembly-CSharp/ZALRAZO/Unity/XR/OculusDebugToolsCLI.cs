/*
 * Starts the command-line debug tool at PATH as a hidden child process, writes each given command
 * to its standard input followed by "exit", and logs the tool's output lines, error lines and exit
 * code through XRLogger. When no file exists at PATH, SendCommands does nothing. Only the latest
 * process is kept in _currentProcess, and Exited clears that field only when it still refers to
 * the process that exited.
 */
using System;
using System.Diagnostics;

namespace ZALRAZO.Unity.XR
{
    public static class OculusDebugToolsCLI
    {
        /// <summary>
        /// Absolute Windows path; its existence is checked on every SendCommands call.
        /// </summary>
        private const string PATH = @"C:\Program Files\Oculus\Support\oculus-diagnostics\OculusDebugToolCLI.exe";

        /// <summary>
        /// Command strings for SendCommands; each one is written as a single line to the tool's
        /// standard input.
        /// </summary>
        public const string HELP = "help";
        public const string DISABLE_ASW = "server:asw.Off";
        public const string ENABLE_ASW = "server:asw.Auto";

        /// <summary>
        /// Each SendCommands call replaces this reference, and Exited sets it back to null.
        /// </summary>
        private static Process _currentProcess;

        public static void SendCommands(params string[] arguments)
        {
            if (System.IO.File.Exists(PATH))
            {
                XRLogger.Log("Path exists");
                // EnableRaisingEvents must be true, or the Exited handler is never raised.
                _currentProcess = new Process {EnableRaisingEvents = true};
                _currentProcess.OutputDataReceived += OutputDataReceived;
                _currentProcess.ErrorDataReceived += ErrorDataReceived;
                _currentProcess.Exited += Exited;
                _currentProcess.StartInfo.FileName = PATH;
                // Redirecting the standard streams requires UseShellExecute to be false.
                _currentProcess.StartInfo.UseShellExecute = false;
                _currentProcess.StartInfo.RedirectStandardInput = true;
                _currentProcess.StartInfo.RedirectStandardOutput = true;
                _currentProcess.StartInfo.RedirectStandardError = true;
                _currentProcess.StartInfo.CreateNoWindow = true;
                _currentProcess.Start();
                // Asynchronous reading can only begin after Start; lines then arrive through the
                // two DataReceived handlers.
                _currentProcess.BeginErrorReadLine();
                _currentProcess.BeginOutputReadLine();
                // Commands are sent in order, one per line, and the trailing "exit" line is
                // written after all of them.
                for (int i = 0; i < arguments.Length; i++)
                {
                    XRLogger.Log(arguments[i]);
                    _currentProcess.StandardInput.WriteLine(arguments[i]);
                }

                XRLogger.Log("exit");
                _currentProcess.StandardInput.WriteLine("exit");
            }
        }

        private static void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null Data value marks the end of the stream; empty lines are skipped as well.
            if (!string.IsNullOrEmpty(e.Data))
                XRLogger.Log("[OVR DebugTools]: {0}", e.Data);
        }

        private static void ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
                XRLogger.Log("[OVR DebugTools]: {0}", e.Data);
        }

        private static void Exited(object sender, EventArgs e)
        {
            // The sender is used rather than _currentProcess, because a later SendCommands call
            // may already have replaced the field.
            var process = (Process)sender;
            XRLogger.Log("[OVR DebugTools]: Process exited with code {0}", process.ExitCode.ToString());
            process.Close();
            if (_currentProcess == process)
                _currentProcess = null;
        }
    }
}
