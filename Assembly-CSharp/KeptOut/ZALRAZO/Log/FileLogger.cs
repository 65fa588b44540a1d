/*
 * Writes log lines to a file named after the app domain, with the extension changed to ".log", and
 * can echo each call to a ConsoleLogger. The constructor takes a writer from a static dictionary
 * keyed by that file name, so every FileLogger in the process shares one writer. When opening the
 * file throws IOException, it tries files with numbered suffixes. Each log call writes the header,
 * an optional tag, the indent prefix and the message. Indent and Unindent change the level and log
 * entry and exit markers.
 */
#define LOG_WARNING
#define LOG_ERROR
#define LOG_INFO

/*
 * LOG_ERROR    - Controls whether [Conditional("LOG_ERROR")] methods are included or omitted
 * LOG_WARNING  - Controls whether [Conditional("LOG_WARNING")] methods are included or omitted
 * LOG_INFO     - Controls whether [Conditional("LOG_INFO")] methods are included or omitted
 */


using System;
using System.IO;
using System.Diagnostics;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using ZALRAZO.Unity;
using System.Collections.Generic;

namespace ZALRAZO.Log
{
	//**********************************************************************
	// FileLogger
	//**********************************************************************
	public class FileLogger : ILogger
	{
		// Private ataribute
		private string header;
		private string _name;
		private int _indent;

		/// <summary>
		/// Keyed by the base ".log" name even when a numbered file was opened, so later loggers
		/// reuse that writer.
		/// </summary>
		private static SortedDictionary<string, TextWriter> tws = new SortedDictionary<string, TextWriter>();
		
		private TextWriter tw;

		public	string name
		{
			get { return _name; }
		}

		private	bool _enabled = true;
    	public bool enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public int indentLevel
		{
			get { return _indent;}
			set 
			{ 
				// The prefix is two spaces per level, so level 3 gives six spaces; a negative
				// level leaves it empty because the loop does not run.
				_indent = value;
				indentPrefix = "";
				for (int i=0; i < _indent; ++i)
				{
					indentPrefix += "  ";
				}
			}
		}
		string indentPrefix = "";

		/// <summary>
		/// Initializes a new instance of the <see cref="FileLogger"/> class.
		/// </summary>
		/// <param name="name">The name of the logger. This will appear in all log messages.</param>
		public FileLogger(string name)	
		{
			// The field is static, so each new logger overwrites it with its own check of standard
			// input.
			isConsole = System.Console.OpenStandardInput(1) != Stream.Null;
			if (isConsole)
				consoleLogger = new ConsoleLogger(name);

			string tmpLogFileName =  AppDomain.CurrentDomain.FriendlyName;
			tmpLogFileName = Path.ChangeExtension(tmpLogFileName, ".log");
		

			if (tws.TryGetValue(tmpLogFileName, out tw) == false)
			{
				string fileName = tmpLogFileName;
				byte i = 0;

				// The first try uses "X.log". After each IOException, i becomes 1, 2 and so on,
				// giving "X.log.1", "X.log.2" and so on. When i reaches 255 the loop ends before
				// that name is tried, so the last attempt is "X.log.254".
				while (i != 255)
				{
					try
					{
						// get the member variable
						StreamWriter sw = File.AppendText(fileName);
						sw.AutoFlush = true;

						// The synchronized wrapper serializes writes from all loggers that share
						// this writer.
						tw = TextWriter.Synchronized(sw);
						tw.WriteLine(System.DateTime.Now);

						tws.Add(tmpLogFileName, tw);

						// Setting i to 255 on success is what ends the loop.
						i = 255;
					}
					catch (IOException)
					{
						i++;
						fileName = string.Format("{0}.{1}", tmpLogFileName, i);
					}
				}
			} 

			_name = name;
			header = string.Format("[{0}] ", name);

		}

		~FileLogger()
		{
		}



		//**********************************************************************
		// public methods implementing ILogger interface
		//**********************************************************************

		void ILogger.Info(string format, params object[] paramList)
		{
			Info(format, paramList);
		}
		[Conditional("LOG_INFO")]
		public void Info(string format, params object[] paramList)
		{
			if(enabled)
			{
			// With no arguments the format is written as is, so braces in the message are not read
			// as placeholders.
			if(paramList == null || paramList.Length == 0)
			{ 
				tw.WriteLine(header + indentPrefix + format);
			}
			else
			{
				tw.WriteLine(header + indentPrefix + format, paramList);
			}
			}
			// The echo to the console runs even when this logger is disabled.
			consoleLogger?.Info(format, paramList);
		}

		void ILogger.Warn(string format, params object[] paramList)
		{
			Warn(format, paramList);
		}
		[Conditional("LOG_WARNING")]
		public void Warn(string format, params object[] paramList)
		{
			if(enabled)
			{
			if(paramList == null || paramList.Length == 0)
			{ 
				tw.WriteLine(header + "[WARNING]" + indentPrefix + format);
			}
			else
			{
				tw.WriteLine(header + "[WARNING]" + indentPrefix + format, paramList);
			}
			}
			consoleLogger?.Warn(format, paramList);
		}
	
		
		void ILogger.Error(string format, params object[] paramList)
		{
			Error(format, paramList);
		}
		[Conditional("LOG_ERROR")]
		public void Error(string format, params object[] paramList)
		{
			if(enabled)
			{
				if (paramList == null || paramList.Length == 0)
				{
					tw.WriteLine(header + "[ERROR]" + indentPrefix + format);
				}
				else
				{
					tw.WriteLine(header + "[ERROR]" + indentPrefix + format, paramList);
				}
			}
			consoleLogger?.Error(format, paramList);
		}

		void ILogger.Exception(Exception exception, string format, params object[] paramList)
		{
			Exception(exception, format, paramList);
		}

		public void Exception(Exception exception, string format, params object[] paramList)
		{
			if (enabled)
			{
				if (paramList == null || paramList.Length == 0)
				{
					tw.WriteLine(header + "[EXCEPTION]" + indentPrefix + format);
				}
				else
				{
					tw.WriteLine(header + "[EXCEPTION]" + indentPrefix + format, paramList);
				}
				// The exception's text follows the message line.
				tw.WriteLine(exception);
			}
			consoleLogger?.Exception(exception, format, paramList);
		}


		
		public void Indent()
		{
			indentLevel++;
			StackTrace st = new StackTrace();
			// Frame 1 is the caller of Indent. Its name is logged after the level rises, so it
			// appears at the deeper indent.
			Info(st.GetFrame(1).GetMethod().Name);
			consoleLogger?.Indent();
		}

		public void Unindent()
		{
			// The level drops before the marker is logged, so the marker lines up with the outer
			// level.
			indentLevel--;
			Info(" () <--");
			consoleLogger?.Unindent();
		}

		private	static bool isConsole;


		/// <summary>
		/// One per instance, so each logger echoes with its own name and indent.
		/// </summary>
		private ConsoleLogger consoleLogger = null;
	}
}
