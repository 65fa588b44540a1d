// Stand-in for Unity's Application, Screen, SystemInfo, Cursor, Resources and PlayerPrefs: plain values; paths under PlayerLoop.dataRoot.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static class Application
	{
		public static bool isEditor => false;
		public static bool isPlaying => PlayerLoop.s_Playing;
		public static RuntimePlatform platform => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
		public static string dataPath => Path.Combine(PlayerLoop.dataRoot, "Data");
		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
		public static string persistentDataPath => Directory.CreateDirectory(Path.Combine(PlayerLoop.dataRoot, "persistent")).FullName;
		public static string companyName => "ZALRAZO";
		public static string productName => "ZALRAZO Launcher";
		public static string unityVersion => "2021.3.0f1";
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		public static void OpenURL(string url) { PlayerLoop.openedUrls.Add(url); Debug.Log("[Application.OpenURL] " + url); }
		public static void Quit() => PlayerLoop.quitRequested = true;
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		// The display setting, e.g. UNITY_SCREEN=7680x1080 (a CAVE's desktop).
		static readonly string[] s_Size = (Environment.GetEnvironmentVariable("UNITY_SCREEN") ?? "1920x1080").Split('x');
		public static int width { get; private set; } = int.Parse(s_Size[0]);
		public static int height { get; private set; } = int.Parse(s_Size[1]);
		public static bool fullScreen { get; set; }
		public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
		public static Resolution[] resolutions => new[] { currentResolution };
		/// <summary>
		/// The width and height change at once here. In Unity the new resolution applies only after
		/// the current frame.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}

	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public enum BatteryStatus { Unknown, Charging, Discharging, NotCharging, Full }

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier => PlayerLoop.Hash(Environment.MachineName + Environment.UserName);
		public static string deviceName => Environment.MachineName;
		public static string deviceModel => "PC";
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string operatingSystem => RuntimeInformation.OSDescription;
		public static string processorType => RuntimeInformation.ProcessArchitecture + " (" + Environment.ProcessorCount + " cores)";
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
		public static string graphicsDeviceName => "Stand-in graphics device";
		public static string graphicsDeviceVendor => "Stand-in";
		public static int graphicsDeviceVendorID => 0;
		public static string graphicsDeviceVersion => "Stand-in 1.0";
		public static BatteryStatus batteryStatus => BatteryStatus.Unknown;
	}

	public enum CursorLockMode { None, Locked, Confined }
	public enum CursorMode { Auto, ForceSoftware }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
		/// <summary>The texture last set (null: the system cursor).</summary>
		public static Texture2D texture { get; private set; }
		/// <summary>
		/// The hotspot and mode are ignored; only the texture is kept.
		/// </summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { Cursor.texture = texture; }
	}

	public static class Resources
	{
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => PlayerLoop.FindObjects(typeof(T), true).ConvertAll(o => (T)o).ToArray();
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Values;
		static string FilePath => Path.Combine(PlayerLoop.dataRoot, "PlayerPrefs.json");
		static Dictionary<string, string> Values
		{
			get
			{
				if (s_Values == null)
					s_Values = File.Exists(FilePath) ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
				return s_Values;
			}
		}
		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
		public static void SetInt(string key, int value) => Values[key] = value.ToString();
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
		public static void SetString(string key, string value) => Values[key] = value;
		/// <summary>
		/// Only this call writes the file. Unity also saves PlayerPrefs when the application quits.
		/// </summary>
		public static void Save()
		{
			if (s_Values == null) return;
			Directory.CreateDirectory(PlayerLoop.dataRoot);
			File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(s_Values));
		}
		internal static void Forget() => s_Values = null;
	}
}
