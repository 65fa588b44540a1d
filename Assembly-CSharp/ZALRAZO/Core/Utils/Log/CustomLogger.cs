/*
 * Wraps caller-supplied delegates as a logger: each message call checks the enabled flag, prepends
 * the current indentation and forwards the format and arguments to the matching delegate. Indent
 * and Unindent change the shared indentation level and log an entry or exit marker, so paired
 * calls bracket a traced method's output.
 */
using System;

namespace ZALRAZO.Core.Utils.Log
{
    public class CustomLogger : ILogger
    {
        public CustomLogger(string name, Action<string, object[]> logInfoDelegate, Action<string, object[]> logWarnDelegate, Action<string, object[]> logErrorDelegate, Action<Exception> logExceptionDelegate)
        {
            this.name = name;
            // Each delegate is required and a null one throws here, so the log methods call them
            // without checks; the name is not checked.
            _logInfoDelegate = logInfoDelegate ?? throw new ArgumentNullException(nameof(logInfoDelegate));
            _logWarnDelegate = logWarnDelegate ?? throw new ArgumentNullException(nameof(logWarnDelegate));
            _logErrorDelegate = logErrorDelegate ?? throw new ArgumentNullException(nameof(logErrorDelegate));
            _logExceptionDelegate = logExceptionDelegate ?? throw new ArgumentNullException(nameof(logExceptionDelegate));
        }

        public string name { get; }
        public bool enabled { get; set; } = true;
        private readonly Action<string, object[]> _logInfoDelegate;
        private readonly Action<string, object[]> _logWarnDelegate;
        private readonly Action<string, object[]> _logErrorDelegate;
        private readonly Action<Exception> _logExceptionDelegate;
        private int _indent = 0;
        private string _indentPrefix = string.Empty;

        public int indentLevel
        {
            get => _indent;
            // Rebuilds the prefix as two spaces per level, so level 3 gives six spaces; a negative
            // level leaves it empty.
            set
            {
                _indent = value;
                _indentPrefix = string.Empty;
                for (var i = 0; i < _indent; i++)
                {
                    _indentPrefix += "  ";
                }
            }
        }

        public void Info(string format, params object[] paramList)
        {
            if (!enabled) return;
            _logInfoDelegate(_indentPrefix + format, paramList);
        }

        public void Warn(string format, params object[] paramList)
        {
            if (!enabled) return;
            _logWarnDelegate(_indentPrefix + format, paramList);
        }

        public void Error(string format, params object[] paramList)
        {
            if (!enabled) return;
            _logErrorDelegate(_indentPrefix + format, paramList);
        }

        public void Exception(Exception exception, string format, params object[] paramList)
        {
            if (!enabled) return;
            // The message goes through the error delegate first, then the exception through its
            // own delegate.
            _logErrorDelegate(_indentPrefix + format, paramList);
            _logExceptionDelegate(exception);
        }

        public void Indent()
        {
            indentLevel++;
            // Frame 1 is the method that called Indent; its name is logged at the new, deeper
            // indentation.
            var stackTrace = new System.Diagnostics.StackTrace();
            Info(stackTrace.GetFrame(1).GetMethod().Name);
        }

        public void Unindent()
        {
            // Decrementing first makes the exit marker print at the caller's outer level.
            indentLevel--;
            Info(" () <--");
        }
    }
}
