// Stand-in for Unity's UnityEngine.Debug: the log goes to the console; drawing calls do nothing.
using System;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static bool developerConsoleVisible { get; set; }
		public static void ClearDeveloperConsole() { }

		static void Write(LogType type, string text)
		{
			string line = type == LogType.Log ? text : "[" + type + "] " + text;
			lock (typeof(Debug)) Console.Out.WriteLine(line);
		}
		public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
		/// <summary>
		/// The context object is dropped here; Unity keeps it to link the message to that object in
		/// the Editor.
		/// </summary>
		public static void Log(object message, Object context) => Log(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogFormat(Object context, string format, params object[] args) => LogFormat(format, args);
		public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarningFormat(format, args);
		public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogErrorFormat(Object context, string format, params object[] args) => LogErrorFormat(format, args);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString());
		public static void LogException(Exception exception, Object context) => LogException(exception);
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
	}
}
