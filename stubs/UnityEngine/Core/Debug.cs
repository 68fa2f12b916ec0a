// Stand-in for the engine's log: messages go to the registered log callbacks and, when asked, standard output.
using System;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		/// <summary>
		/// Fixed at true, unlike Unity, which gives false in non-development player builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		internal static void Write(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			if (Engine.LogToConsole) System.Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
			Application.Report(text, type == LogType.Log ? "" : Environment.StackTrace, type);
		}

		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }
		public static void LogWarningFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogError(object message, Object context) { Write(message, LogType.Error); }
		public static void LogException(Exception exception) { Write(exception, LogType.Exception); }
		/// <summary>
		/// Draws nothing here; Unity shows the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
	}
}
