/*
 * Appends prefixed log lines to a shared log file named after the application, and mirrors each
 * call to a ConsoleLogger when standard input is available. The constructor opens or reuses a
 * synchronized, auto-flushing writer kept in a static dictionary, so every instance in the process
 * writes through one writer per file name. Line layout and indentation match ConsoleLogger. Each
 * logging method writes to the file only when enabled, then forwards the same call to the console
 * logger either way.
 */
#define LOG_INFO
#define LOG_WARNING
#define LOG_ERROR

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ZALRAZO.Core.Utils.Log
{
    public class FileLogger : ILogger
    {
        #region Fields

        /// <summary>
        /// Keyed by the .log name derived from the application, not by the file actually opened, so
        /// later loggers reuse the first writer.
        /// </summary>
        private static readonly SortedDictionary<String, TextWriter> _tws = new SortedDictionary<string, TextWriter>();

        private string _indentPrefix = string.Empty;
        private readonly string _header;
        private int _indent;

        private readonly TextWriter _tw;

        /// <summary>
        /// Static, but reassigned by each constructor.
        /// </summary>
        private static bool _isConsole;

        private ConsoleLogger _consoleLogger = null;

        #endregion

        #region Properties

        public string name { get; }

        public int indentLevel
        {
            get => _indent;
            set
            {
                _indent = value;
                _indentPrefix = string.Empty;
                for (int indent = 0; indent < _indent; indent++)
                {
                    _indentPrefix += "  ";
                }
            }
        }

        public bool enabled { get; set; } = true;

        #endregion

        #region Constructors

        public FileLogger(string name)
        {
            // Standard input counts as present when the stream returned isn't Stream.Null.
            _isConsole = !ReferenceEquals(Console.OpenStandardInput(1), Stream.Null);
            if (_isConsole)
            {
                _consoleLogger = new ConsoleLogger(name);
            }

            var appName = System.AppDomain.CurrentDomain.FriendlyName;

            // For example, a domain named Game.exe yields Game.log.
            appName = Path.ChangeExtension(appName, ".log");

            if (!_tws.TryGetValue(appName, out _tw))
            {
                String candName = appName;

                // On IOException the next name is tried: Game.log, Game.log.1, up to Game.log.254;
                // after 255 failures the loop ends with no writer opened.
                byte candidate = 0;
                while (candidate != byte.MaxValue)
                {
                    try
                    {
                        var sw = File.AppendText(candName);
                        sw.AutoFlush = true;
                        // The synchronized wrapper serializes writes from different threads, and
                        // AutoFlush pushes each line to disk as it is written.
                        _tw = TextWriter.Synchronized(sw);
                        // A timestamp line marks where this process's output begins in the
                        // appended file.
                        _tw.WriteLine(DateTime.Now);
                        _tws.Add(appName, _tw);
                        // Setting the counter to its maximum ends the loop after success.
                        candidate = byte.MaxValue;
                    }
                    catch (IOException)
                    {
                        ++candidate;
                        candName = $"{appName}.{candidate}";
                    }
                }
            }

            this.name = name;
            _header = $"[{name}] ";
        }

        #endregion

        #region Methods

        ~FileLogger() { }

        void ILogger.Info(string format, params object[] paramList) => Info(format, paramList);

        [Conditional("LOG_INFO")]
        public void Info(string format, params object[] paramList)
        {
            if (enabled)
            {
                if (paramList == null || paramList.Length == 0)
                {
                    _tw.WriteLine(_header + _indentPrefix + format);
                }
                else
                {
                    _tw.WriteLine(_header + _indentPrefix + format, paramList);
                }
            }

            // Forwarding sits outside the enabled check, so disabling this logger leaves console
            // output governed by the console logger's own enabled flag.
            _consoleLogger?.Info(format, paramList);


        }

        void ILogger.Warn(string format, params object[] paramList) => Warn(format, paramList);

        [Conditional("LOG_WARNING")]
        public void Warn(string format, params object[] paramList)
        {
            if (enabled)
            {
                if (paramList == null || paramList.Length == 0)
                {
                    _tw.WriteLine(_header + "[WARNING]" + _indentPrefix + format);
                }
                else
                {
                    _tw.WriteLine(_header + "[WARNING]" + _indentPrefix + format, paramList);
                }
            }

            _consoleLogger?.Warn(format, paramList);

        }

        void ILogger.Error(string format, params object[] paramList) => Error(format, paramList);

        [Conditional("LOG_ERROR")]
        public void Error(string format, params object[] paramList)
        {
            if (enabled)
            {
                if (paramList == null || paramList.Length == 0)
                {
                    _tw.WriteLine(_header + "[ERROR]" + _indentPrefix + format);
                }
                else
                {
                    _tw.WriteLine(_header + "[ERROR]" + _indentPrefix + format, paramList);
                }
            }

            _consoleLogger?.Error(format, paramList);
        }

        void ILogger.Exception(Exception exception, string format, params object[] paramList) => Exception(exception, format, paramList);

        public void Exception(Exception exception, string format, params object[] paramList)
        {
            if (enabled)
            {
                if (paramList == null || paramList.Length == 0)
                {
                    _tw.WriteLine(_header + "[EXCEPTION]" + _indentPrefix + format);
                }
                else
                {
                    _tw.WriteLine(_header + "[EXCEPTION]" + _indentPrefix + format, paramList);
                }
                // The file gets the exception's string form without header or prefix.
                _tw.WriteLine(exception);
            }

            _consoleLogger?.Exception(exception, format, paramList);
        }

        public void Indent()
        {
            indentLevel++;

            var stackTrace = new StackTrace();
            Info(stackTrace.GetFrame(1).GetMethod().Name);

            // The Info call above already reached the console at its old level; the console
            // logger's Indent then raises its own level and logs a further line naming the frame
            // above it, which is this method.
            _consoleLogger?.Indent();
        }

        public void Unindent()
        {
            indentLevel--;

            Info(" () <--");

            _consoleLogger?.Unindent();
        }

        #endregion
    }
}
