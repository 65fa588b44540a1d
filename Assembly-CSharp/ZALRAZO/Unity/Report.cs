/*
 * Runs a Python script as a child process that turns a JSON file and an HTML template into an HTML
 * report. Generate builds the command line, hooks the exit and stream events, and returns without
 * waiting. Callers poll finished. ProcessExited sets it when the child ends, and every path that
 * launches nothing sets it at once. The logging helpers share a lazily resolved logger and are
 * compiled in only with DEBUG_REPORT.
 */
using System;
using System.Diagnostics;
using System.IO;
using ZALRAZO.Core.Utils.Log;
using UnityEngine;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Unity.XR;
using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;


namespace ZALRAZO.Unity
{
    /// <summary>
    /// Convert json model and a template specification into an html page to
    /// done a report.
    /// </summary>
    public static class Report
    {

        /// <summary>
        /// Default for templateFile: a bare file name, passed to the script without being combined
        /// with any folder.
        /// </summary>
        private const string __TEMPLATE_NAME = "template.html";

        /// <summary>
        /// Only the newest launch is stored here, but ProcessExited is attached to every launched
        /// process, so any of them ending sets finished.
        /// </summary>
        private static Process _currentProcess;

        /// <summary>
        /// False from the start of Generate until the child exits or a skip or error path ends the
        /// call.
        /// </summary>
        public static bool finished { get; private set; }

        /// <summary>
        /// Try to generate the report from the json file.
        /// </summary>
        /// <param name="templateFile">the template of the report</param>
        /// <param name="reportFileDestination">the html file to write, a temporary one when empty</param>
        /// <param name="jsonFile">the absolute path of the json file</param>
        public static void Generate(string templateFile = __TEMPLATE_NAME, string reportFileDestination = null, string jsonFile = null)
        {
            try
            {
                Report.finished = false;
                // These platforms get no child process; the report is marked done with no output.
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WebGLPlayer)
                    Report.finished = true;
                else
                {
                    // With no JSON file nothing starts and the report counts as finished at once.
                    if (string.IsNullOrEmpty(jsonFile) == false)
                    {
                        // A relative JSON path throws here, and the outer catch turns that into a
                        // logged error with finished set to true.
                        if (!Path.IsPathRooted(jsonFile))
                            throw new Exception(string.Format("{0} path must be absolute", jsonFile));

                        // Forward slash path separators are used for the script location.
                        string script = PathEx.Shellify(Path.Combine(Application.dataPath, "Plugins/ZALRAZO/Assets/Python/Report/report.py"));

                        // The result reads -json <json> -tpl <template>, later followed by -html
                        // <report>, each path first passed through Shellify.
                        string arguments = string.Format("-json {0}", PathEx.Shellify(jsonFile));
                        arguments += string.Format(" -tpl {0}", PathEx.Shellify(templateFile));
                        // Without a destination, a temporary JSON file name is reused with json
                        // replaced by html.
                        if (string.IsNullOrEmpty(reportFileDestination))
                            reportFileDestination = PathEx.GetTempJSONFileName().Replace("json", "html");
                        if (!string.IsNullOrEmpty(reportFileDestination))
                            arguments += string.Format(" -html {0}", PathEx.Shellify(reportFileDestination));

                        _currentProcess = new Process();
                        _currentProcess.StartInfo.FileName = XREnvironment.pythonExePath;
                        // -u makes Python unbuffered, so lines reach the redirected streams as
                        // soon as they are printed.
                        _currentProcess.StartInfo.Arguments = string.Format("-u {0} {1}", script, arguments);
                        _currentProcess.StartInfo.UseShellExecute = false;
                        _currentProcess.StartInfo.RedirectStandardError = true;
                        _currentProcess.StartInfo.RedirectStandardOutput = true;
                        _currentProcess.StartInfo.CreateNoWindow = true;
                        // Without this the Exited event is never raised, and ProcessExited is the
                        // only place a launched run becomes finished.
                        _currentProcess.EnableRaisingEvents = true;
                        _currentProcess.Exited += new EventHandler(ProcessExited);
                        // Reading the redirected output keeps the child from stalling once the
                        // pipe buffer fills.
                        _currentProcess.OutputDataReceived += new DataReceivedEventHandler((sender, e) =>
                        {
                            // standard output is only drained
                        });

                        _currentProcess.ErrorDataReceived += new DataReceivedEventHandler((sender, e) =>
                        {
                            try
                            {
                                // A null Data marks the end of the stream and is skipped.
                                if (e.Data != null)
                                {
                                    Debug.LogError(e.Data);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                Debug.LogException(ex);
                            }
                        });

                        Debug.Log(arguments);
                        // A new call replaces _currentProcess without waiting for or stopping an
                        // earlier run.
                        _currentProcess.Start();
                        // Asynchronous reading can only begin after Start; without these calls the
                        // handlers above never fire.
                        _currentProcess.BeginOutputReadLine();
                        _currentProcess.BeginErrorReadLine();
                    }
                    else
                        Report.finished = true;
                }
            }
            catch (Exception e)
            {
                // Any failure, including the relative-path check, still sets finished so pollers
                // stop waiting.
                Report.finished = true;
                Debug.LogError(e.Message);
                Debug.LogException(e);
            }
        }

        private static void ProcessExited(object sender, System.EventArgs e)
        {
            // Raised whether the script succeeded or failed, because the exit code is not checked.
            Report.finished = true;
        }

        #region Logging
        static ILogger _logger = default;
        public static ILogger logger
        {
            get
            {
                // Cached on first success; if no ILogging implementation is found, _logger stays
                // null and the lookup repeats on the next access.
                if (_logger == null)
                {
                    var loggerManager = Implementator.Get<ILogging>();
                    if (loggerManager != null)
                        _logger = loggerManager.Get("UnityLogger", "REPORT");
                }

                return _logger;
            }
        }

        /// <summary>
        /// Calls to Log, LogWarning and LogError are removed at compile time unless DEBUG_REPORT is
        /// defined for the calling code.
        /// </summary>
        [global::System.Diagnostics.Conditional("DEBUG_REPORT")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [global::System.Diagnostics.Conditional("DEBUG_REPORT")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [global::System.Diagnostics.Conditional("DEBUG_REPORT")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
        #endregion
    }

}
