/*
 * Produces a report by running a Python script as a child process and tracks its completion
 * through static state. Generate builds the command line from a JSON input path, a template, and
 * optional HTML and PDF outputs. It records which of those paths are temporary and starts the
 * process without waiting. ProcessExited then sets finished and deletes the temporary files.
 * Callers poll finished, which is also set when the Python executable is missing or Generate
 * throws. The Log helpers write through a logger fetched lazily from Implementator.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Utils.Log.ILogger;
using System.IO;

using ZALRAZO.Utils.Log;
using ZALRAZO.Utils;
using ZALRAZO.Utils.IO;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;
using System.Threading;

namespace ZALRAZO.Unity
{

    public static class Report
    {
        /// <summary>
        /// Copied from Generate's locals just before the process starts so ProcessExited can delete
        /// temporary files. A second Generate before the first process exits overwrites them.
        /// </summary>
        static string _htmlFile = null;
        static bool _tempHtmlFile = false;
        static string _jsonFile = null;
        static bool _tempJsonFile = false;

        public static bool finished { get; private set; } = false;

        static Process _currentPocess = null;

        static ILogger _logger;
        /// <summary>
        /// Fetched on first read. It stays null, and the fetch is retried on each read, while no
        /// ILogging implementation is available.
        /// </summary>
        public static ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging pdILogging = Implementator.Get<ILogging>();
                    if (pdILogging != null)
                    {
                        _logger = pdILogging.Get("UnityLogger", "REPORT");
                    }
                }

                return _logger;
            }
        }

        /// <summary>
        /// With tempJsonFile false and no jsonFile, a temporary path is generated and marked for
        /// deletion. A caller passing tempJsonFile true must also pass jsonFile, otherwise nothing
        /// runs and finished stays false.
        /// </summary>
        public static void Generate(string templateFile = "template.html", string pdfFile = null, string htmlFile = null, string jsonFile = null, bool dumpJson = false, bool tempJsonFile = false)
        {
            try
            {
                finished = false;

                if (tempJsonFile == false && string.IsNullOrEmpty(jsonFile))
                {
                    jsonFile = PathEx.GetTempJSONFileName();
                    tempJsonFile = true;
                }

                if (!string.IsNullOrEmpty(jsonFile))
                {
                    if (!Path.IsPathRooted(jsonFile))
                    {
                        // A relative jsonFile throws here, and the catch turns that into finished
                        // = true plus two logged errors.
                        throw new Exception(string.Format("{0} path must be absolute", jsonFile));
                    }

                    if (!File.Exists(XREnvironment.pythonExePath))
                    {
                        // Without a Python executable it marks the run finished and returns.
                        finished = true;
                        return;
                    }

                    // The script path is relative to the data folder and uses / separators.
                    string finalArgs = PathEx.Shellify(Path.Combine(Application.dataPath, "Plugins/ZALRAZO/Assets/Python/Report/report.py"));

                    // The script path comes first, then -json and -tpl, followed by -html, -pdf
                    // and --json-dump as they apply.
                    string args = string.Format("-json {0}", PathEx.Shellify(jsonFile));
                    args += string.Format(" -tpl {0}", PathEx.Shellify(templateFile));

                    bool tempHtmlFile = false;
                    if (string.IsNullOrEmpty(htmlFile))
                    {
                        // The HTML path reuses a fresh temporary JSON name with "json" replaced by
                        // "html", and it is marked for deletion on exit.
                        htmlFile = PathEx.GetTempJSONFileName();
                        htmlFile = htmlFile.Replace("json", "html");
                        tempHtmlFile = true;
                    }

                    if (!string.IsNullOrEmpty(htmlFile))
                    {
                        args += string.Format(" -html {0}", PathEx.Shellify(htmlFile));
                    }

                    if (!string.IsNullOrEmpty(pdfFile))
                    {
                        args += string.Format(" -pdf {0}", PathEx.Shellify(pdfFile));
                    }

                    if (dumpJson)
                    {
                        args += string.Format(" --json-dump");
                    }

                    _currentPocess = new Process();
                    _currentPocess.StartInfo.FileName = XREnvironment.pythonExePath;
                    _currentPocess.StartInfo.Arguments = string.Format("{0} {1}", finalArgs, args);
                    // Redirecting the output streams requires UseShellExecute to be false, and
                    // Exited fires only with EnableRaisingEvents set.
                    _currentPocess.StartInfo.UseShellExecute = false;
                    _currentPocess.StartInfo.RedirectStandardError = true;
                    _currentPocess.StartInfo.RedirectStandardOutput = true;
                    _currentPocess.StartInfo.CreateNoWindow = true;
                    _currentPocess.EnableRaisingEvents = true;
                    _currentPocess.Exited += ProcessExited;

                    // The static paths are set before Start, so ProcessExited, which can run on
                    // another thread, sees them.
                    _tempHtmlFile = tempHtmlFile;
                    _htmlFile = htmlFile;

                    _tempJsonFile = tempJsonFile;
                    _jsonFile = jsonFile;

                    // The wait handles are disposed as soon as Start returns and reading begins;
                    // the handlers drain the output and only mark end of stream.
                    using (AutoResetEvent outputWaitHandle = new AutoResetEvent(false))
                    {
                        using (AutoResetEvent errorWaitHandle = new AutoResetEvent(false))
                        {
                            _currentPocess.OutputDataReceived += (sender, e) =>
                            {
                                try
                                {
                                    if (e.Data == null)
                                    {
                                        outputWaitHandle.Set();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            };
                            _currentPocess.ErrorDataReceived += (sender, e) =>
                            {
                                try
                                {
                                    if (e.Data == null)
                                    {
                                        errorWaitHandle.Set();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            };

                            // Start returns at once; Generate does not wait for the script, and
                            // completion is reported only through finished.
                            _currentPocess.Start();
                            _currentPocess.BeginOutputReadLine();
                            _currentPocess.BeginErrorReadLine();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                finished = true;
                Debug.LogError(e.Message);
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Runs when the process ends, whatever its exit code. finished is set before the deletes,
        /// so a poller may see it while the temporary files still exist.
        /// </summary>
        static void ProcessExited(object sender, EventArgs e)
        {
            finished = true;

            if (_tempHtmlFile) { File.Delete(_htmlFile); }
            if (_tempJsonFile) { File.Delete(_jsonFile); }
        }

        /// <summary>
        /// Calls to these helpers, including evaluation of their arguments, are removed at compile
        /// time unless DEBUG_REPORT is defined.
        /// </summary>
        [Conditional("DEBUG_REPORT")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [Conditional("DEBUG_REPORT")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        [Conditional("DEBUG_REPORT")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
