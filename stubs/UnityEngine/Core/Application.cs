// Stand-in for the engine's Application: scene loading by name, the log callback, paths and platform facts.
using System;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		static LogCallback logCallback;

		/// <summary>
		/// Fixed at false here, unlike Unity, which gives true inside the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }

		/// Folder for saved data; the GAME_DATA_DIR variable, or this setting, points it elsewhere.
		public static string persistentDataPath
		{
			get
			{
				return dataFolder ?? Environment.GetEnvironmentVariable("GAME_DATA_DIR")
					?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game");
			}
			// Unity's property is read-only; this setter also reloads PlayerPrefs.
			set { dataFolder = value; PlayerPrefs.Reload(); }
		}
		static string dataFolder;

		public static int loadedLevel { get { return Engine.SceneIndex(Engine.LoadedScene); } }
		public static string loadedLevelName { get { return Engine.LoadedScene; } }
		public static void LoadLevel(string name) { Engine.QueueLoad(name); }
		public static void LoadLevel(int index) { Engine.QueueLoad(Engine.SceneName(index) ?? index.ToString()); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.QueueLoad(name); }
		public static bool UnloadLevel(string name) { Engine.Unload(name); return true; }
		public static bool CanStreamedLevelBeLoaded(string name) { return Engine.HasScene(name); }
		public static float GetStreamProgressForLevel(string name) { return Engine.HasScene(name) ? 1f : 0f; }

		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
		internal static void Report(string condition, string stackTrace, LogType type) { logCallback?.Invoke(condition, stackTrace, type); }
	}
}
