// Stand-in for Unity's Application, Debug, Time, Screen, SystemInfo, PlayerPrefs, Input and their enums; values come from the host's settings.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxEditor = 16 }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum KeyCode { None = 0, Escape = 27 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static string persistentDataPath => Dir(Path.Combine(UnityHost.DataPath, "files"));
		public static string streamingAssetsPath => Path.Combine(UnityHost.DataPath, "StreamingAssets");
		static string Dir(string p) { Directory.CreateDirectory(p); return p; }
		public static bool isPlaying => true;
		/// <summary>
		/// Always Android, whatever machine the host runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>
		/// Only records the URL and prints it, so nothing is opened.
		/// </summary>
		public static void OpenURL(string url) { UnityHost.LastOpenedURL = url; Console.Out.WriteLine("[OpenURL] " + url); }
		/// <summary>
		/// Only sets a flag and prints a line, so the process goes on running, unlike Quit in a
		/// Unity player.
		/// </summary>
		public static void Quit() { UnityHost.QuitRequested = true; Console.Out.WriteLine("[Quit]"); }
		internal static void RaiseLog(string condition, string stack, LogType type)
		{
			logMessageReceived?.Invoke(condition, stack, type);
		}
	}

	public static class Debug
	{
		[ThreadStatic] static bool inLog;
		static void Write(LogType type, object message, string stack, string extra = "")
		{
			string text = message?.ToString() ?? "Null";
			Console.Out.WriteLine((type == LogType.Log ? text : "[" + type + "] " + text) + extra);
			if (inLog) return;
			inLog = true;
			try { Application.RaiseLog(text, stack ?? "", type); }
			catch (Exception e) { Console.Out.WriteLine("[Exception] in log handler: " + e); }
			finally { inLog = false; }
		}
		/// <summary>
		/// Log and LogWarning hand an empty stack trace to logMessageReceived, where Unity passes
		/// the caller's stack.
		/// </summary>
		public static void Log(object message) => Write(LogType.Log, message, null);
		/// <summary>
		/// The context object is ignored.
		/// </summary>
		public static void Log(object message, Object context) => Write(LogType.Log, message, null);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
		public static void LogWarning(object message) => Write(LogType.Warning, message, null);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
		public static void LogError(object message) => Write(LogType.Error, message, Environment.StackTrace);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogException(Exception exception)
		{
			string stack = exception.StackTrace ?? "";
			var top = stack.Split('\n');
			// The console gets the first frames of the stack too.
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, stack, stack.Length == 0 ? "" : "\n" + string.Join("\n", top, 0, Math.Min(4, top.Length)).TrimEnd());
		}
		public static void LogException(Exception exception, Object context) => LogException(exception);
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() => Environment.StackTrace;
	}

	public static class Time
	{
		internal static double m_time, m_unscaledTime, m_real;
		internal static float m_delta, m_unscaledDelta;
		internal static int m_frame;
		public static float time => (float)m_time;
		public static float deltaTime => m_delta;
		public static float unscaledTime => (float)m_unscaledTime;
		public static float unscaledDeltaTime => m_unscaledDelta;
		public static float realtimeSinceStartup => (float)m_real;
		public static float timeScale { get; set; } = 1;
	}

	public static class Screen
	{
		public static int width => UnityHost.ScreenWidth;
		public static int height => UnityHost.ScreenHeight;
		public static int sleepTimeout { get; set; } = -2;
	}
	public static class SleepTimeout { public const int NeverSleep = -1; }

	public static class SystemInfo
	{
		public static int systemMemorySize => int.TryParse(Environment.GetEnvironmentVariable("UNITY_MEMORY_MB"), out int m) ? m : 3000;
	}

	public static class PlayerPrefs
	{
		static JObject data;
		static string File => Path.Combine(Directory.CreateDirectory(Path.Combine(UnityHost.DataPath, "shared_prefs")).FullName, "PlayerPrefs.json");
		static JObject Data
		{
			get
			{
				if (data == null)
				{
					try { data = System.IO.File.Exists(File) ? JObject.Parse(System.IO.File.ReadAllText(File)) : new JObject(); }
					catch (Exception) { data = new JObject(); }
				}
				return data;
			}
		}
		internal static void Unload() => data = null;
		/// <summary>
		/// Every change is written to the file at once, while Unity's PlayerPrefs writes on Save or
		/// on quit.
		/// </summary>
		static void Set(string key, JToken v) { Data[key] = v; Save(); }
		public static void SetInt(string key, int value) => Set(key, new JValue(value));
		public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));
		public static int GetInt(string key, int defaultValue) => Data[key] is JValue v && v.Type == JTokenType.Integer ? (int)v : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Data[key] is JValue v && v.Type == JTokenType.String ? (string)v : defaultValue;
		public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
		static void Save() => System.IO.File.WriteAllText(File, Data.ToString());
	}

	public static class Input
	{
		public static Vector3 mousePosition => UnityHost.MousePos;
		/// <summary>
		/// Only button 0 ever reports a press or release, while Unity also reports buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButtonDown(int button) => button == 0 && UnityHost.MouseDown;
		public static bool GetMouseButtonUp(int button) => button == 0 && UnityHost.MouseUp;
		/// <summary>
		/// Never more than one touch.
		/// </summary>
		public static int touchCount => UnityHost.TouchActive ? 1 : 0;
		public static bool GetKeyUp(KeyCode key) => UnityHost.KeysUp.Contains(key);
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	public abstract class PropertyAttribute : Attribute { }
	public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}
