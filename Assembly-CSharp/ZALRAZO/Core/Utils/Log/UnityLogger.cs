/*
 * Writes Unity console messages behind a "[name] " header and a box-drawing prefix that tracks
 * nesting depth, using the first UnityEngine.Object argument as the log context. The indentLevel
 * setter rebuilds the prefix and notes whether depth rose or fell; indentPrefix shows that
 * direction once, then resets it. Info, Warn and Error calls compile only where their Conditional
 * symbol is defined; Exception has no such attribute.
 */
#define LOG_INFO
#define LOG_WARNING
#define LOG_ERROR
using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Core.Utils.Log
{
	public class UnityLogger : ILogger
	{
		private readonly string _header;

		enum Level {
			None,
			Up,
			Down
		}
		private Level _level=Level.None;

		private const string __INDENT_SEPARATOR  = " "; // U+3000
		private const string __INDENT_SEPARATOR2 = "┃";
		private const string __INDENT_LEVEL_UP   = "┏━";
		private const string __INDENT_LEVEL_MD   = "┣━";
		private const string __INDENT_LEVEL_DN   = "┗━";
		private int _indent = 0;
		private string  _indentPrefix="";
	    public string name { get; }

		/// <summary>
		/// Returns count characters: __INDENT_SEPARATOR first, then a ┃ bar for each further level;
		/// count 3 gives separator, ┃, ┃, and count 0 or less gives an empty string.
		/// </summary>
		private string Separator(int count)
		{
			string s = string.Empty;
			for(int indents=0;indents<count;indents++){
				if(indents>0){
					s += __INDENT_SEPARATOR2;

				} else {
					s += __INDENT_SEPARATOR;
				}
			}
			return s;
		}
		public int indentLevel {
			get { return _indent; }
			// Recomputes the prefix and records the direction of change; setting the same value
			// keeps the previous _level. A non-empty prefix ends with ┣━ and a space, so depth 2
			// gives separator, ┃, ┣━.
			set { 
				var delta = value - _indent;
				_indent = value;
				_indentPrefix = Separator(_indent);
				if(delta > 0) {
					_level = Level.Up;
				} else if(delta < 0) {
					_level = Level.Down;
				}
				if(!string.IsNullOrEmpty(_indentPrefix)) {
					_indentPrefix += __INDENT_LEVEL_MD + " ";
				}
			}
		}
		
		private string indentPrefix {
			get {
				string prefix = "";
				prefix += _indentPrefix;
				switch(_level) {
				 case Level.Up:
					prefix = prefix.Replace(__INDENT_LEVEL_MD, __INDENT_LEVEL_UP);
					break;
				case Level.Down:
					// Above depth 0, ┣━ becomes ┃┗━; at depth 0 the prefix is empty with nothing
					// to replace, so ┗━ is appended instead.
					if(indentLevel > 0) {
						prefix = prefix.Replace(__INDENT_LEVEL_MD, __INDENT_SEPARATOR2+__INDENT_LEVEL_DN);
					} else {
						prefix += " "+__INDENT_LEVEL_DN+" ";
					}
					break;
				}
				// Cleared so only the first line after a depth change shows the up or down glyph.
				_level = Level.None;
				if(!PlayMode.isMainThread) {
					prefix += $"Ⓣ:{System.Threading.Thread.CurrentThread.ManagedThreadId} ";
				}
				return prefix;
			}
		}
        public bool enabled { get; set; } = true;

		public UnityLogger(string name)
		{
			this.name = name;
			_header = $"[{name}] ";
		}

		~UnityLogger()
		{
		}

        void ILogger.Info(string format, params object[] paramList) => Info(format, paramList);
		[Conditional("LOG_INFO")]
		public void Info(string format, params object[] paramList)
		{
            if (enabled)
            {
                // Without arguments the text goes out unformatted, so braces in it are not read as
                // placeholders.
                if (paramList == null || paramList.Length == 0)
                    Debug.Log(_header + indentPrefix + format, Get(paramList));
                else
                    Debug.LogFormat(Get(paramList), _header + indentPrefix + format, paramList);
            }
		}
        void ILogger.Warn(string format, params object[] paramList) => Warn(format, paramList);
		[Conditional("LOG_WARNING")]
        public void Warn(string format, params object[] paramList)
		{
            if(enabled)
            {
                if (paramList == null || paramList.Length == 0)
                    Debug.LogWarning(_header + "[WARNING]" + indentPrefix + format, Get(paramList));
                else
                    Debug.LogWarningFormat(Get(paramList), _header + "[WARNING]" + indentPrefix + format, paramList);
            }
		}
        void ILogger.Error(string format, params object[] paramList) => Error(format, paramList);
		[Conditional("LOG_ERROR")]
        public void Error(string format, params object[] paramList)
		{
            if (enabled)
            {
                if (paramList == null || paramList.Length == 0)
                    Debug.LogError(_header + "[ERROR]" + indentPrefix + format, Get(paramList));
                else
                    Debug.LogErrorFormat(Get(paramList), _header + "[ERROR]" + indentPrefix + format, paramList);
            }
		}
        void ILogger.Exception(Exception exception, string format, params object[] paramList) => Exception(exception, format, paramList);
        public void Exception(Exception exception, string format, params object[] paramList)
		{
			if(enabled) {
				// The message and the exception are logged as two entries sharing the same context
				// object.
				Debug.LogErrorFormat(Get(paramList), _header + "[EXCEPTION]" + indentPrefix + format, paramList);
				Debug.LogException(exception, Get(paramList));
			}
		}
		public void Indent()
		{
			indentLevel++;
			StackTrace callStack = new StackTrace();

			// Frame 1 is Indent's caller, so the line names the opening method and, logged after
			// incrementing, shows the up glyph.
			Info($"{callStack.GetFrame(1).GetMethod().Name}() ←");
		}
		public void Unindent() {
			// Decremented before logging so the exit line carries the down glyph.
			indentLevel--;
			Info("() →");
		}
		/// <summary>
		/// Returns the first UnityEngine.Object among the arguments, or null if there is none or
		/// the array is null.
		/// </summary>
		public static UnityEngine.Object Get(params object[] paramList)
		{
			UnityEngine.Object obj = null;
            if (paramList != null)
            {
                for (var i = 0; i < paramList.Length; ++i)
                {
                    if (paramList[i] is UnityEngine.Object)
                    {
                        obj = paramList[i] as UnityEngine.Object;
                        break;
                    }
                }
            }
			return obj;
		}
	}
}
