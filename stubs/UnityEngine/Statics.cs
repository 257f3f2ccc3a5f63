// Stand-in for Unity's static services: Debug, Time, Input, Screen, Application, PlayerPrefs,
// SystemInfo, QualitySettings and their enums. Values come from the Host (Host.cs) or the machine.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
			// Unlike Unity, which only writes the message to the log, this stub also adds it to
			// Host.Errors, as LogException below does.
			Host.Errors.Add("" + message);
		}

		public static void LogException(Exception exception)
		{
			Console.WriteLine("Exception: " + exception);
			Host.Errors.Add(exception.ToString());
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public static class Input
	{
		internal static readonly bool[] held = new bool[3];
		static readonly bool[] before = new bool[3], down = new bool[3], up = new bool[3];
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keysBefore = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; internal set; }
		/// <summary>
		/// This is always an empty array in this stub, so touchCount is 0; Unity reports the
		/// fingers on the screen.
		/// </summary>
		public static Touch[] touches { get; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static DeviceOrientation deviceOrientation { get; } = DeviceOrientation.Portrait;

		public static bool GetMouseButtonDown(int button) { return down[button]; }
		public static bool GetMouseButtonUp(int button) { return up[button]; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		internal static void BeginFrame()
		{
			for (int b = 0; b < held.Length; b++)
			{
				down[b] = held[b] && !before[b];
				up[b] = !held[b] && before[b];
				before[b] = held[b];
			}
			keysDown.Clear(); keysDown.UnionWith(keys); keysDown.ExceptWith(keysBefore);
			keysBefore.Clear(); keysBefore.UnionWith(keys);
		}

		internal static void Reset()
		{
			Array.Clear(held, 0, 3); Array.Clear(before, 0, 3); Array.Clear(down, 0, 3); Array.Clear(up, 0, 3);
			keys.Clear(); keysBefore.Clear(); keysDown.Clear();
			mousePosition = Vector3.zero;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// This stub reports a fixed 720 by 1280 portrait screen, unlike Unity, which reports the
		/// real display size.
		/// </summary>
		public static int width { get; } = 720;
		public static int height { get; } = 1280;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer }

	public static class Application
	{
		public static string persistentDataPath { get; internal set; }
		public static string dataPath { get; internal set; }
		public static string temporaryCachePath { get; internal set; }
		public static string streamingAssetsPath { get; internal set; }
		public static RuntimePlatform platform { get; } = RuntimePlatform.Android;
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; } = "";

		public static void LoadLevel(string name) { World.pendingScene = name; }

		/// <summary>
		/// This stub only writes the link to the console; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			World.quitRequested = true;
		}
	}

	/// <summary>Kept in PlayerPrefs.txt under persistentDataPath, one "key=value" line each.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;

		static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Values()
		{
			if (values != null) return values;
			values = new Dictionary<string, string>();
			if (System.IO.File.Exists(File))
				foreach (string line in System.IO.File.ReadAllLines(File))
				{
					int eq = line.LastIndexOf('=');
					if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
				}
			return values;
		}

		internal static void Forget() { values = null; }

		public static bool HasKey(string key) { return Values().ContainsKey(key); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			int v;
			string s;
			return Values().TryGetValue(key, out s) && int.TryParse(s, out v) ? v : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			// Each SetInt rewrites the whole file at once, whereas Unity keeps changes in memory
			// until PlayerPrefs.Save is called or the application quits.
			Values()[key] = value.ToString();
			Directory.CreateDirectory(Application.persistentDataPath);
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in values) lines.Add(kv.Key + "=" + kv.Value);
			System.IO.File.WriteAllLines(File, lines);
		}
	}

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static class SystemInfo
	{
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceModel { get { return Read("/sys/devices/virtual/dmi/id/product_name") ?? "PC"; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static string deviceUniqueIdentifier { get { return Read("/etc/machine-id") ?? Environment.MachineName; } }

		public static string processorType
		{
			get
			{
				string info = Read("/proc/cpuinfo") ?? "";
				foreach (string line in info.Split('\n'))
					if (line.StartsWith("model name")) return line.Substring(line.IndexOf(':') + 1).Trim();
				return Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "unknown";
			}
		}

		static string Read(string path)
		{
			try { return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path).Trim() : null; }
			catch (Exception) { return null; }
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
		public static int antiAliasing { get; set; }
		public static int shadowCascades { get; set; }
		public static float shadowDistance { get; set; }
	}
}
