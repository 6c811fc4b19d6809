// Stand-in for the Unity engine (UnityEngine): Debug, Application and LogType. Not Unity's code.
using System;
using System.IO;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception,
	}

	/// <summary>Log lines: printed to the console and passed to Application.logMessageReceived.</summary>
	public static class Debug
	{
		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogErrorFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Error); }

		/// <summary>An exception thrown by a script message or coroutine (the frame goes on).</summary>
		internal static void Report(Exception e)
		{
			string text = e.GetType().Name + ": " + e.Message;
			Console.WriteLine(text + Environment.NewLine + e.StackTrace);
			Application.Raise(text, e.StackTrace ?? "", LogType.Exception);
		}

		static void Write(object message, LogType type)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(text);
			Application.Raise(text, "", type);
		}
	}

	/// <summary>The running application.</summary>
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		/// <summary>GAME_DATA_PATH, else "data" under the current directory; Host.Reset sets it.</summary>
		public static string persistentDataPath { get; internal set; } = DefaultDataPath();

		public static string version { get { return "1.0"; } }

		/// <summary>Prints and records the URL (Host.OpenedUrls).</summary>
		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL: " + url);
			Host.OpenedUrls.Add(url);
		}

		static string DefaultDataPath()
		{
			string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
			return string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "data") : path;
		}

		internal static void Raise(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
	}
}
