/*
 * Sends log lines to the Unity console through Debug.Log, LogWarning and LogError. Each line
 * starts with the logger's name, then an optional level tag and a box-drawing tree that shows
 * nesting depth. Setting indentLevel rebuilds the stored prefix and records whether depth went up
 * or down. The indentPrefix getter turns that pending change into an opening or closing marker for
 * the next line only, then clears it. Lines written off the main thread also carry the managed
 * thread id, and every call passes Context.Get(paramList) as the Unity context object.
 */
using UnityEngine;
using System.Diagnostics;
using System.Threading;

using ZALRAZO.Unity.PlayMode;

namespace ZALRAZO.Unity.Log
{
  public class UnityLogger : ZALRAZO.Utils.Log.ILogger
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

    const string INDENT_SEPARATOR = " ";
    const string INDENT_SEPARATOR2 = "┃";
    const string INDENT_LEVEL_UP = "┏━";
    const string INDENT_LEVEL_MD = "┣━";
    const string INDENT_LEVEL_DN = "┗━";

    private enum Level
    {
      None = 0,
      Up = 1,
      Down = 2
    }

    /// <summary>
    /// Builds the column part of the tree: a space for the first position and a vertical bar for
    /// each later one, so a count of 3 gives " ┃┃" and zero or less gives an empty string.
    /// </summary>
    private string Separator(int count)
    {
      string s = string.Empty;
      for (int i = 0; i < count; i++)
      {
        if (i > 0)
          s += INDENT_SEPARATOR2;
        else
          s += INDENT_SEPARATOR;
      }
      return s;
    }
     
    private int _indent = 0;
    public int indentLevel
    {
      get { return _indent; }
      set 
      {
        // The difference is taken before _indent is overwritten; setting the same value leaves any
        // pending level as it was.
        int dif = value - _indent;
        _indent = value;
        _indentPrefix = Separator(_indent);

        if (dif > 0)
          level = Level.Up;
        else if (dif < 0)
          level = Level.Down;

        // At depth 0 the prefix stays empty; otherwise a middle branch is appended, so depth 1
        // gives " ┣━ " and depth 2 gives " ┃┣━ ".
        if (string.IsNullOrEmpty(_indentPrefix) == false)
          _indentPrefix += INDENT_LEVEL_MD + INDENT_SEPARATOR;

      }
    }

    private Level level = Level.None;

    private string _indentPrefix = "";
    private string indentPrefix
    {
      get 
      {
        string prefix = "";
        prefix += _indentPrefix;

        // Going from 0 to 1 turns " ┣━ " into " ┏━ ", and going from 2 to 1 gives " ┃┗━ ". Going
        // from 1 to 0 leaves an empty stored prefix, so " ┗━ " is appended instead.
        switch(level)
        {
          case Level.Up:
            prefix = prefix.Replace(INDENT_LEVEL_MD, INDENT_LEVEL_UP);
          break;

          case Level.Down:
          if( indentLevel > 0 )
            prefix = prefix.Replace(INDENT_LEVEL_MD, INDENT_SEPARATOR2 + INDENT_LEVEL_DN);
          else
            prefix += " " + INDENT_LEVEL_DN + " ";
          break;
        }
        // The marker is consumed by the first read, so only the line right after a change shows
        // it; reads happen only when a line is actually written.
        level = Level.None;


        if( PlayMode.isMainThread == false )
        {
          prefix += string.Format("Ⓣ:{0} ", Thread.CurrentThread.ManagedThreadId);
        }

        return prefix;
      }
    }

    public UnityLogger(string name)
    {
      _name = name;
      header = string.Format("[{0}] ", name);
    }

    ~UnityLogger() { }

    void ZALRAZO.Utils.Log.ILogger.Info(string format, params object[] paramList) { Info(format, paramList); }

    [Conditional("LOG_INFO")]
    public void Info(string format, params object[] paramList)
    {
      if (enabled == true)
      {
        // A null or empty list takes the format string as is, so braces in it are not parsed as
        // placeholders.
        if (paramList == null || paramList.Length == 0)
        {
          Debug.Log(header + indentPrefix + format, Context.Get(paramList));
        }
        else
        {
          Debug.LogFormat(Context.Get(paramList), header + indentPrefix + format, paramList);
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
          Debug.LogWarning(header + "[WARNING]" + indentPrefix + format, Context.Get(paramList));
        }
        else
        {
          Debug.LogWarningFormat(Context.Get(paramList), header + "[WARNING]" + indentPrefix + format, paramList);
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
          Debug.LogError(header + "[ERROR]" + indentPrefix + format, Context.Get(paramList));
        }
        else
        {
          Debug.LogErrorFormat(Context.Get(paramList), header + "[ERROR]" + indentPrefix + format, paramList);
        }
      }
    }

    void ZALRAZO.Utils.Log.ILogger.Exception(System.Exception exception, string format, params object[] paramList) { Exception(exception, format, paramList); }

    public void Exception(System.Exception exception, string format, params object[] paramList)
    {
      if (enabled == true)
      {
        // Unlike the other levels, the message always goes through the formatting overload, and
        // the exception is then logged with the same context.
        Debug.LogErrorFormat(Context.Get(paramList), header + "[EXCEPTION]" + indentPrefix + format, paramList);
        Debug.LogException(exception, Context.Get(paramList));
      }
    }

    public void Indent()
    {
      indentLevel++;

      StackTrace stacktrace = new StackTrace();
      // Frame 1 is the caller of Indent; its name is logged after the level rises, so this line
      // carries the opening marker.
      Info(string.Format("{0}() ←", stacktrace.GetFrame(1).GetMethod().Name));

    }

    public void Unindent()
    {
      indentLevel--;

      Info("() →");
    }

  }
}
