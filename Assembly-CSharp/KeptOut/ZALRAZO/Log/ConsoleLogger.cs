/*
 * Writes log lines to the console, each starting with the logger's name in brackets, then an
 * optional level tag and an indent prefix. Info, Warn and Error are marked Conditional, so calls
 * to them are removed at compile time unless LOG_INFO, LOG_WARNING or LOG_ERROR is defined where
 * the call is compiled. Exception has no such attribute. The ILogger members forward to the public
 * methods. Indent and Unindent change indentLevel before logging a marker, so the marker itself
 * appears at the new depth.
 */
using System;
using System.Diagnostics;

using ZALRAZO.Utils.Log;

namespace ZALRAZO.Log
{
  public class ConsoleLogger : ZALRAZO.Utils.Log.ILogger
  {
    private string header;
    private string _name;
    public string name
    {
      get { return _name; }
    }

    private bool _enabled = true;
    public bool enabled
    {
      get { return _enabled; }
      set { _enabled = value; }
    }

    private int _indent = 0;
    public int indentLevel
    {
      get { return _indent; }
      // Rebuilds the prefix from scratch at two spaces per level, so level 3 gives six spaces;
      // zero or a negative value gives an empty prefix.
      set
      {
        _indent = value;
        indentPrefix = "";
        for (int i = 0; i < _indent; i++)
        {
          indentPrefix += "  ";
        }
      }
    }

    private string indentPrefix = "";

    public ConsoleLogger(string name)
    {
      _name = name;
      // Built once in the constructor, so a name of NET gives the header "[NET] " on every line.
      header = string.Format("[{0}] ", name);
    }

    ~ConsoleLogger() { }

    /// <summary>
    /// Calls made through ILogger reach Info through this forwarder, whose own call is kept or
    /// dropped by whether LOG_INFO is defined for this assembly.
    /// </summary>
    void ZALRAZO.Utils.Log.ILogger.Info(string format, params object[] paramList) { Info(format, paramList); }

    [Conditional("LOG_INFO")]
    public void Info(string format, params object[] paramList)
    {
      if (enabled == true)
      {
        if (paramList == null || paramList.Length == 0)
        {
          Console.WriteLine(header + indentPrefix + format);
        }
        else
        {
          Console.WriteLine(header + indentPrefix + format, paramList);
        }
      }
    }

    void ZALRAZO.Utils.Log.ILogger.Warn(string format, params object[] paramList) { Warn(format, paramList); }

    [Conditional("LOG_WARNING")]
    public void Warn(string format, params object[] paramList)
    {
      if (enabled == true)
      {
        if (paramList == null || paramList.Length == 0)
        {
          Console.WriteLine(header + "[WARNING]" + indentPrefix + format);
        }
        else
        {
          Console.WriteLine(header + "[WARNING]" + indentPrefix + format, paramList);
        }
      }
    }

    void ZALRAZO.Utils.Log.ILogger.Error(string format, params object[] paramList) { Error(format, paramList); }

    [Conditional("LOG_ERROR")]
    public void Error(string format, params object[] paramList)
    {
      if (enabled == true)
      {
        if (paramList == null || paramList.Length == 0)
        {
          Console.WriteLine(header + "[ERROR]" + indentPrefix + format);
        }
        else
        {
          Console.WriteLine(header + "[ERROR]" + indentPrefix + format, paramList);
        }
      }
    }

    void ZALRAZO.Utils.Log.ILogger.Exception(System.Exception exception, string format, params object[] paramList) { Exception(exception, format, paramList); }

    /// <summary>
    /// The message is written, then the exception itself.
    /// </summary>
    public void Exception(System.Exception exception, string format, params object[] paramList)
    {
      if (enabled == true)
      {
        if (paramList == null || paramList.Length == 0)
        {
          Console.WriteLine(header + "[EXCEPTION]" + indentPrefix + format);
        }
        else
        {
          Console.WriteLine(header + "[EXCEPTION]" + indentPrefix + format, paramList);
        }
        // The exception is written through its string form on a second line, with the same header,
        // tag and indent as the message.
        Console.WriteLine(header + "[EXCEPTION]" + indentPrefix + exception);
      }
    }

    public void Indent()
    {
      indentLevel++;

      StackTrace stacktrace = new StackTrace();
      // Frame 1 of the new stack trace is the method that called Indent, so its name is logged one
      // level deeper than before.
      Info(stacktrace.GetFrame(1).GetMethod().Name);
    }

    public void Unindent()
    {
      // The level is lowered before logging, so the closing marker lines up with the enclosing
      // level.
      indentLevel--;

      Info(" () <--");
    }

  }
}
