// Stand-in for Unity's Application, Debug, Time, Screen, SystemInfo, PlayerPrefs, Input and their enums; values come from the host's settings.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Korean = 23, Spanish = 34, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Home = 278, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, Menu = 319, Mouse0 = 323, Mouse1, Mouse2
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static string persistentDataPath => Dir(UnityHost.DataPath);
		public static string temporaryCachePath => Dir(Path.Combine(UnityHost.DataPath, "cache"));
		public static string streamingAssetsPath => Path.Combine(UnityHost.DataPath, "StreamingAssets");
		public static string dataPath => UnityHost.DataPath;
		static string Dir(string p) { Directory.CreateDirectory(p); return p; }
		public static bool isPlaying => true;
		public static bool isEditor => false;
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static string version => Environment.GetEnvironmentVariable("UNITY_APP_VERSION") ?? "1.0.0";
		public static int targetFrameRate { get; set; } = -1;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage => Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_LANGUAGE"), out SystemLanguage l) ? l : SystemLanguage.Korean;
		public static void OpenURL(string url) { UnityHost.LastOpenedURL = url; Console.Out.WriteLine("[OpenURL] " + url); }
		public static void Quit() { UnityHost.QuitRequested = true; Console.Out.WriteLine("[Quit]"); }
		internal static void RaiseLog(string condition, string stack, LogType type)
		{
			logMessageReceived?.Invoke(condition, stack, type);
		}
	}

	public static class Debug
	{
		[ThreadStatic] static bool inLog;
		static void Write(LogType type, object message, string stack)
		{
			string text = message?.ToString() ?? "Null";
			Console.Out.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
			if (inLog) return;
			inLog = true;
			try { Application.RaiseLog(text, stack ?? "", type); }
			catch (Exception e) { Console.Out.WriteLine("[Exception] in log handler: " + e); }
			finally { inLog = false; }
		}
		public static void Log(object message) => Write(LogType.Log, message, null);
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
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + (top.Length > 0 && top[0].Length > 0 ? "\n" + string.Join("\n", top, 0, Math.Min(4, top.Length)).TrimEnd() : ""), stack);
		}
		public static void LogException(Exception exception, Object context) => LogException(exception);
		public static void LogAssertion(object message) => Write(LogType.Assert, message, null);
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", Environment.StackTrace); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, Environment.StackTrace); }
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
		public static int frameCount => m_frame;
		public static float timeScale { get; set; } = 1;
	}

	public static class Screen
	{
		public static int width => UnityHost.ScreenWidth;
		public static int height => UnityHost.ScreenHeight;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
	public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

	public static class SystemInfo
	{
		public static int systemMemorySize => int.TryParse(Environment.GetEnvironmentVariable("UNITY_MEMORY_MB"), out int m) ? m : 3000;
	}

	public static class PlayerPrefs
	{
		static JObject data;
		static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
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
		static void Set(string key, JToken v) { Data[key] = v; Save(); }
		public static void SetInt(string key, int value) => Set(key, new JValue(value));
		public static void SetFloat(string key, float value) => Set(key, new JValue((double)value));
		public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => Data[key] is JValue v && v.Type == JTokenType.Integer ? (int)v : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0);
		public static float GetFloat(string key, float defaultValue) => Data[key] is JValue v && v.Type == JTokenType.Float ? (float)v : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Data[key] is JValue v && v.Type == JTokenType.String ? (string)v : defaultValue;
		public static bool HasKey(string key) => Data.ContainsKey(key);
		public static void DeleteKey(string key) { if (Data.Remove(key)) Save(); }
		public static void DeleteAll() { Data.RemoveAll(); Save(); }
		public static void Save() => System.IO.File.WriteAllText(File, Data.ToString());
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		public static Vector3 mousePosition => UnityHost.MousePos;
		public static bool GetMouseButton(int button) => button == 0 && UnityHost.MouseHeld;
		public static bool GetMouseButtonDown(int button) => button == 0 && UnityHost.MouseDown;
		public static bool GetMouseButtonUp(int button) => button == 0 && UnityHost.MouseUp;
		public static int touchCount => UnityHost.TouchActive ? 1 : 0;
		public static Touch GetTouch(int index)
		{
			if (index != 0 || !UnityHost.TouchActive) throw new ArgumentException("Index out of bounds.");
			return UnityHost.CurrentTouch;
		}
		public static bool GetKey(KeyCode key) => UnityHost.KeysHeld.Contains(key);
		public static bool GetKeyDown(KeyCode key) => UnityHost.KeysDown.Contains(key);
		public static bool GetKeyUp(KeyCode key) => UnityHost.KeysUp.Contains(key);
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	public abstract class PropertyAttribute : Attribute { }
	public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
}
