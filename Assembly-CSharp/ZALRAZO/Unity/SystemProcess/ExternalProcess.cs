/*
 * Launches an external executable on a background thread and turns the tagged lines it writes to
 * standard output into Message objects. Execute builds the ProcessStartInfo. The worker thread
 * starts the process, registers a MessageQueue under the process id in the static messageQueues
 * map, starts async reading, blocks until exit, then raises Exit and unregisters the queue. Each
 * output line goes through ConvertRawDataToMessage, which raises OnMessage and enqueues a Message
 * into the queue found for the sender's id. Kill and the exit path both remove that entry, after
 * which further lines are dropped.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using ZALRAZO.Core;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;

namespace ZALRAZO.Unity.SystemProcess
{
    public class ExternalProcess
    {
        /// <summary>
        /// Receives the tag field (the first split field, e.g. "#3"), the parsed type, and every
        /// field after the type.
        /// </summary>
        public delegate void OnMessageDelegate(string id, Logging.Type type, params string[] values);

        /// <summary>
        /// Assigned inside the worker thread, so it stays null until that thread runs; after
        /// several Execute calls on one instance it holds the latest process.
        /// </summary>
        protected Process process;
        /// <summary>
        /// Same object as the entry in messageQueues for the running process, created only after
        /// the process has started.
        /// </summary>
        protected MessageQueue pendingMessages;
        /// <summary>
        /// When true the child gets a visible window and its output is not redirected, so no lines
        /// reach ConvertRawDataToMessage.
        /// </summary>
        protected bool debugWindow;
        /// <summary>
        /// Set only by Kill; nothing here resets it.
        /// </summary>
        public bool killed { get; private set; }

        public event OnMessageDelegate OnMessage;
        public event EmptyEvent OnStart, OnExit;

        public ExternalProcess(bool debugWindow)
        {
            this.debugWindow = debugWindow;
        }

        protected virtual void Start()
        {
			OnStart?.Invoke();
        }
        protected virtual void Exit()
        {
			OnExit?.Invoke();
        }

        /// <summary>
        /// Returns true only when there was a running process; the queue is unregistered before the
        /// kill so lines still being read are dropped instead of enqueued.
        /// </summary>
        public virtual bool Kill()
        {
            bool killed = false;
            
            if(process != null && !process.HasExited)
            {
                this.killed = true;

                lock (messageQueues) messageQueues.Remove(process.Id);
                process.Kill();

                killed = true;
            }

            return killed;
        }

        /// <summary>
        /// Convenience overload with no working directory and UseShellExecute off.
        /// </summary>
        public Thread Execute(string executable, List<string> arguments = null, List<string> environmentPaths = null, ProcessPriorityClass priority = ProcessPriorityClass.BelowNormal)
        {
            return Execute(executable, null, false, arguments, environmentPaths, priority);
        }
        /// <summary>
        /// Configures the start info on the calling thread and returns the already started worker
        /// thread, which owns the process for its whole life.
        /// </summary>
        public Thread Execute(string executable, string workingDir, bool useShellExecute = false, List<string> arguments = null, List<string> environmentPaths = null, ProcessPriorityClass priority = ProcessPriorityClass.BelowNormal)
        {
            File.Exists(executable);

            // Set up start info and append environment paths if there are any
            var startInfo = new ProcessStartInfo();

            if(environmentPaths != null)
            {
                foreach(var path in environmentPaths)
                {
                    // Appends with ';' after the inherited PATH, e.g. PATH "A" plus ["B","C"]
                    // gives "A;B;C".
                    startInfo.EnvironmentVariables["PATH"] += ";"+path;
                }
            }

            startInfo.FileName = executable;

            if (arguments != null)
            {
                foreach (var arg in arguments)
                {
                    // Each argument gets a leading space, so ["-a","x"] yields " -a x"; arguments
                    // are not quoted.
                    startInfo.Arguments += " "+arg;
                }
            }

            startInfo.UseShellExecute = useShellExecute;

            if(!string.IsNullOrEmpty(workingDir))
            {
                startInfo.WorkingDirectory = workingDir;
            }

            startInfo.CreateNoWindow = !debugWindow;

            // Redirection cannot be combined with shell execute, so it is set only in that case.
            if (!useShellExecute)
            {
                startInfo.RedirectStandardOutput = !debugWindow;
                startInfo.RedirectStandardError = !debugWindow;
            }

            var thread = new Thread(() =>
            {
                process = new Process();

                if(!useShellExecute)
                {
                    process.OutputDataReceived += ProcessOutputDataReceived;
                    process.ErrorDataReceived += ProcessErrorDataReceived;
                }
                process.EnableRaisingEvents = true;

                process.StartInfo = startInfo;

                process.Start();

                pendingMessages = new MessageQueue();
                // Registered before BeginOutputReadLine so the first lines already find their
                // queue.
                lock (messageQueues) messageQueues.Add(process.Id, pendingMessages);

                if (!useShellExecute && !debugWindow)
                {
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                }

                // Setting the priority fails if the process has already exited; that case is
                // ignored.
                try { process.PriorityClass = priority; } catch (InvalidOperationException) { }
                // Exceptions from OnStart handlers or the wait are swallowed so Exit and the queue
                // removal below still run.
                try
                {
                    Start();
                    process.WaitForExit();
                }
                catch (Exception) { }
                Exit();

                lock (messageQueues) messageQueues.Remove(process.Id);
            });
            thread.Start();

            return thread;
        }

        /// <summary>
        /// Runs once per output line on a thread-pool thread; the sender's process id selects the
        /// queue, and 0 is used when the sender is not a Process.
        /// </summary>
        private void ProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            int id = 0;
            if(sender is Process)
            {
                id = (sender as Process).Id;
            }

            // Parse failures, such as a non-numeric progress value or too few fields, are
            // swallowed so one bad line does not stop reading.
            try { ConvertRawDataToMessage(id, e.Data); } catch (Exception) { }
        }
        private void ProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
        }
        
        protected static Dictionary<int, MessageQueue> messageQueues = new Dictionary<int, MessageQueue>();
        /// <summary>
        /// Expects "#&lt;id&gt;|#TYPE#|field|...", as written by Logging.Message. Example:
        /// "#1|#PROGRESS#|Build|Compiling|0.5" splits into five fields, matches Progress, and
        /// becomes Message(Progress, "Build", "Compiling", 0.5).
        /// </summary>
        protected virtual void ConvertRawDataToMessage(int id, string rawMessage)
        {
            // Lines not starting with PROGRESS_TAG, or holding only the tag, are ignored entirely.
            if(!string.IsNullOrEmpty(rawMessage) && rawMessage[0] == Logging.PROGRESS_TAG && rawMessage.Length > 1)
            {
                var splitted = rawMessage.Trim().Split(Logging.PROGRESS_SEPARATOR);

                var tag = splitted[0];

                Message message = null;
                if (splitted.Length > 1)
                {
                    // Find prefix
                    var type = Logging.Type.None;
                    // Compares against FormatType, e.g. "#TEXT#"; an unmatched field leaves the
                    // type None.
                    foreach (Logging.Type type_ in Enum.GetValues(typeof(Logging.Type)))
                    {
                        if (splitted[1].Trim() == Logging.FormatType(type_))
                        {
                            type = type_;

                            break;
                        }
                    }

                    // Raised for every tagged line with at least two fields, including None and
                    // Result types, before any Message is built.
                    if (OnMessage != null) OnMessage(tag, type, splitted.Length >= 3 ? splitted.Skip(2).ToArray() : new string[0]);

                    // Adjusts the static counter shared by all instances; any third field other
                    // than "++" or "--" leaves it unchanged.
                    if (type == Logging.Type.Indent)
                    {
                        switch (splitted[2])
                        {
                            case "++": ExternalProcess.indent++; break;
                            case "--": ExternalProcess.indent--; break;
                        }
                    }

                    if (type == Logging.Type.Progress)
                    {
                        switch (splitted.Length)
                        {
                            case 4: // ::Progress|[MESSAGE_TITLE]|[MESSAGE_TEXT]
                                message = new Message(type, splitted[2], splitted[3], 0f);
                                break;
                            case 5: // ::Progress|[MESSAGE_TITLE]|[MESSAGE_TEXT]|[MESSAGE_VALUE]
                                message = new Message(type, splitted[2], splitted[3], float.Parse(splitted[4]));
                                break;
                            default:
                                break;
                        }
                    }
                    else if (type == Logging.Type.ProgressEnd)
                    {
                        // Only the title field is used; extra fields are ignored.
                        message = new Message(type, splitted[2]);
                    }
                    else if (type == Logging.Type.Text)
                    {
                        // A '|' inside the text splits it further, and only the first part becomes
                        // the text.
                        message = new Message(type, splitted[2], splitted[3]);
                    }
                    else if (type == Logging.Type.Error)
                    {
                        message = new Message(type, splitted[2]);
                    }
                }

                // No Message is created for Action, Result or None types, and a line whose process
                // has no registered queue is dropped.
                MessageQueue queue; 
                bool found;
                lock (messageQueues) found = messageQueues.TryGetValue(id, out queue);
                if (message != null && found)
                {
                    // Locked on the queue itself, so readers must lock the same MessageQueue when
                    // dequeuing.
                    lock (queue) queue.Enqueue(message);
                }
            }
        }

        /// <summary>
        /// Number of four-space steps that indentValue prefixes; zero or a negative value gives no
        /// prefix.
        /// </summary>
        public static int indent { get; set; }

        static string indentValue
        {
            get
            {
                string result = "";
                for (int n = 0; n < indent; n++) result += "    ";

                return result;
            }
        }

        /// <summary>
        /// Calls to these helpers are removed at compile time unless DEBUG_EXTERNAL_PROCESS is
        /// defined where they are called.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_EXTERNAL_PROCESS")]
        public static void Log(string format, params object[] paramList)
        {
			logger.Info(indentValue + format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_EXTERNAL_PROCESS")]
        public static void LogWarning(string format, params object[] paramList)
        {
			logger.Warn(indentValue + format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_EXTERNAL_PROCESS")]
        public static void LogError(string format, params object[] paramList)
        {
			logger.Error(indentValue + format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_EXTERNAL_PROCESS")]
        public static void LogException(System.Exception exception, string format, params object[] paramList)
        {
            // Unlike the other helpers, no indentation prefix is added.
            logger.Exception(exception, format, paramList);
        }
		
		private static ILogger _logger = null;
		/// <summary>
		/// Resolved lazily; while Implementator.Get returns null the getter returns null and
		/// retries on the next access.
		/// </summary>
		public static ILogger logger 
		{
			get
			{
				if(_logger == null)
				{
					var logging = Implementator.Get<ILogging>();
					
					if(logging != null)
					{
						_logger = logging.Get("UnityLogger", "EXTERNAL_PROCESS");
					}
				}
				
				return _logger;
			}
		}
    }
}
