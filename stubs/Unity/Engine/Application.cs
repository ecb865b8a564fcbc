// Stand-in of the Unity engine: Application, Screen, Debug, PlayerPrefs, Resources, QualitySettings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

	public static class Application
	{
		public static readonly List<string> OpenedURLs = new List<string>();
		/// <summary>
		/// Always LinuxPlayer in this stub, whatever the host; Unity reports the platform the game
		/// actually runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool runInBackground { get; set; }
		public static string persistentDataPath => Engine.DataFolder;
		public static string temporaryCachePath => Dir("cache");
		public static string dataPath => Dir("app");
		public static string streamingAssetsPath => Dir("StreamingAssets");
		static string Dir(string sub) { var d = Path.Combine(Engine.DataFolder, sub); Directory.CreateDirectory(d); return d; }
		/// <summary>
		/// Only records and logs the address, while Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("OpenURL " + url); }
		public static bool isQuitting { get; private set; }
		/// <summary>
		/// Unity ends the player here, but this stub only sets isQuitting and sends
		/// OnApplicationQuit to the active objects, and frames go on.
		/// </summary>
		public static void Quit()
		{
			isQuitting = true;
			Engine.SendAll("OnApplicationQuit", null);
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 720;
		public static int height { get; set; } = 1280;
		public static float dpi { get; set; } = 160f;
		public static int sleepTimeout { get; set; }
		public static DeviceOrientation orientation { get; set; } = DeviceOrientation.Portrait;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Debug
	{
		static void Write(string level, object message) => Console.WriteLine(level + (message ?? "Null"));
		public static void Log(object message) => Write("", message);
		public static void Log(object message, Object context) => Write("", message);
		public static void LogWarning(object message) => Write("Warning: ", message);
		public static void LogWarning(object message, Object context) => Write("Warning: ", message);
		public static void LogError(object message) => Write("Error: ", message);
		public static void LogError(object message, Object context) => Write("Error: ", message);
		public static void LogException(Exception exception) => Write("Exception: ", exception);
		public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string loadedFrom;
		static string FilePath => Path.Combine(Engine.DataFolder, "PlayerPrefs.txt");
		static Dictionary<string, string> V
		{
			get
			{
				if (values != null && loadedFrom == FilePath) return values;
				loadedFrom = FilePath;
				values = new Dictionary<string, string>();
				if (File.Exists(loadedFrom))
					foreach (var line in File.ReadAllLines(loadedFrom))
					{
						int t = line.IndexOf('\t');
						if (t > 0) values[Uri.UnescapeDataString(line.Substring(0, t))] = Uri.UnescapeDataString(line.Substring(t + 1));
					}
				return values;
			}
		}
		static string Get(string key) => V.TryGetValue(key, out var v) ? v : null;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Get(key) ?? defaultValue;
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => int.TryParse(Get(key), out var i) ? i : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) => float.TryParse(Get(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f) ? f : defaultValue;
		/// <summary>
		/// Each setter writes the whole file at once, while Unity keeps changes in memory until
		/// Save or quit.
		/// </summary>
		public static void SetString(string key, string value) { V[key] = value ?? ""; Save(); }
		public static void SetInt(string key, int value) { V[key] = value.ToString(); Save(); }
		public static void SetFloat(string key, float value) { V[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture); Save(); }
		public static bool HasKey(string key) => V.ContainsKey(key);
		public static void DeleteKey(string key) { V.Remove(key); Save(); }
		public static void Save() => File.WriteAllLines(FilePath, V.Select(kv => Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(kv.Value)));
	}

	public static class Resources
	{
		public static string ViewsFolder { get; set; }
		static string Views()
		{
			if (ViewsFolder != null) return ViewsFolder;
			foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
				for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
					if (Directory.Exists(Path.Combine(d.FullName, "src", "Views"))) return ViewsFolder = Path.Combine(d.FullName, "src", "Views");
			return null;
		}
		public static Object Load(string path)
		{
			var dir = Views();
			if (dir == null) return null;
			foreach (var p in new[] { path, Path.GetFileName(path) })
			{
				var f = Path.Combine(dir, p + ".txt");
				if (File.Exists(f)) return dfView.Load(f);
			}
			return null;
		}
		public static T Load<T>(string path) where T : Object => Load(path) as T;
	}

	public static class QualitySettings
	{
		/// <summary>
		/// Empty in this stub, while Unity switches to that quality level.
		/// </summary>
		public static void SetQualityLevel(int index) { }
	}

}
