/*
 * Defines the logging contract: a named logger with an on/off switch, an indentation level, three
 * severities plus exception reporting, and a source that hands out loggers by filter name and
 * optional logger name.
 */
using System;

namespace ZALRAZO.Core.Utils.Log
{
    public interface ILogger
    {
        string name { get; }
        bool enabled { get; set; }
        int indentLevel { get; set; }

        void Info(string format, params object[] paramList);
        void Warn(string format, params object[] paramList);
        void Error(string format, params object[] paramList);
        void Exception(Exception exception, string format, params object[] paramList);
        void Indent();
        void Unindent();
    }

    public interface ILogging
    {
        ILogger Get(string filterName);
        ILogger Get(string loggerName, string filterName);
    }
}
