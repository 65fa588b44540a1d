/*
 * Writes prefixed log lines to standard output. Each message starts with a header built from the
 * logger's name. Warnings, errors and exceptions then get a severity tag, and every message gets
 * two spaces per indent level. Info, Warn and Error carry Conditional attributes, so calls to them
 * from files lacking the matching symbol are dropped at compile time. Calls through ILogger go via
 * the explicit implementations here, where the symbols are defined. Indent and Unindent raise or
 * lower the level and log a line naming the calling method or marking its exit.
 */
#define LOG_INFO
#define LOG_WARNING
#define LOG_ERROR

using System;
using System.Diagnostics;
using System.Reflection;

namespace ZALRAZO.Core.Utils.Log
{
    public class ConsoleLogger : ILogger
    {
        private string _indentPrefix = string.Empty;
        private readonly string _header;
        private int _indent;

        public string name { get; }

        /// <summary>
        /// Setting the level rebuilds the prefix: level 2 gives four spaces, and zero or a negative
        /// level gives an empty prefix.
        /// </summary>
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

        public ConsoleLogger(string name)
        {
            this.name = name;
            _header = $"[{name}] ";
        }

        ~ConsoleLogger() { }

        void ILogger.Info(string format, params object[] paramList) => Info(format, paramList);

        [Conditional("LOG_INFO")]
        public void Info(string format, params object[] paramList)
        {
            if (enabled)
            {
                // With no arguments the format is written as it stands, so braces in it are not
                // parsed; with arguments the header, prefix and format together form the composite
                // format string.
                if (paramList == null || paramList.Length == 0)
                {
                    Console.WriteLine(_header + _indentPrefix + format);
                }
                else
                {
                    Console.WriteLine(_header + _indentPrefix + format, paramList);
                }
            }
        }

        void ILogger.Warn(string format, params object[] paramList) => Warn(format, paramList);

        [Conditional("LOG_WARNING")]
        public void Warn(string format, params object[] paramList)
        {
            if (enabled)
            {
                if (paramList == null || paramList.Length == 0)
                {
                    Console.WriteLine(_header + "[WARNING]" + _indentPrefix + format);
                }
                else
                {
                    Console.WriteLine(_header + "[WARNING]" + _indentPrefix + format, paramList);
                }
            }
        }

        void ILogger.Error(string format, params object[] paramList) => Error(format, paramList);

        [Conditional("LOG_ERROR")]
        public void Error(string format, params object[] paramList)
        {
            if (enabled)
            {
                if (paramList == null || paramList.Length == 0)
                {
                    Console.WriteLine(_header + "[ERROR]" + _indentPrefix + format);
                }
                else
                {
                    Console.WriteLine(_header + "[ERROR]" + _indentPrefix + format, paramList);
                }
            }
        }

        void ILogger.Exception(Exception exception, string format, params object[] paramList) => Exception(exception, format, paramList);

        public void Exception(Exception exception, string format, params object[] paramList)
        {
            if (enabled)
            {
                if (paramList == null || paramList.Length == 0)
                {
                    Console.WriteLine(_header + "[EXCEPTION]" + _indentPrefix + format);
                }
                else
                {
                    Console.WriteLine(_header + "[EXCEPTION]" + _indentPrefix + format, paramList);
                }
                // The exception is written on its own line after the message, using its string
                // form.
                Console.WriteLine(_header + "[EXCEPTION]" + _indentPrefix + exception);
            }
        }

        public void Indent()
        {
            indentLevel++;
            // Frame 0 is Indent itself, so frame 1 is the caller whose method name gets logged at
            // the new level.
            var stackTrace = new StackTrace();
            Info(stackTrace.GetFrame(1).GetMethod().Name);
        }

        public void Unindent()
        {
            // The level drops first, so the exit marker is written one level shallower than the
            // entry line Indent wrote.
            indentLevel--;
            Info(" () <--");
        }
    }
}
