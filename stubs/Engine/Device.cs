// Stand-in for the Unity engine's device side: saved preferences, application, screen, keys, console log and editor attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {

	public enum RuntimePlatform { LinuxPlayer, Android, IPhonePlayer, BlackBerryPlayer }

	public static class Application {
		/// Set by the host from its environment.
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static string persistentDataPath = "gamedata";
		/// Sends OnApplicationQuit and asks the host's loop to end.
		public static void Quit () {
			if (EngineLoop.QuitRequested) return;
			EngineLoop.SendAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
			EngineLoop.QuitRequested = true;
		}
	}

	/// Kept as JSON in PlayerPrefs.json under Application.persistentDataPath, written by Save (and on Quit), so values survive a restart.
	public static class PlayerPrefs {
		static Dictionary<string, string> values;
		static string loadedFrom;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, string> Values {
			get {
				if (values == null || loadedFrom != FilePath) {
					loadedFrom = FilePath;
					values = File.Exists(loadedFrom) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(loadedFrom)) : new Dictionary<string, string>();
				}
				return values;
			}
		}
		public static void SetString (string key, string value) { Values[key] = value; }
		public static string GetString (string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
		public static void DeleteAll () { Values.Clear(); }
		public static void Save () {
			if (values == null) return;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(loadedFrom)));
			File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
		}
		internal static void Forget () { values = null; loadedFrom = null; }
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1, SystemSetting = -2;
	}
	public static class Screen {
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	/// The one key the host feeds.
	public enum KeyCode { Escape = 27 }

	public static class Input {
		static readonly HashSet<KeyCode> queued = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		/// GetKeyDown(key) is true during the next frame only.
		public static void PressKey (KeyCode key) { queued.Add(key); }
		public static bool GetKeyDown (KeyCode key) { return down.Contains(key); }
		internal static void NextFrame () { down.Clear(); down.UnionWith(queued); queued.Clear(); }
		internal static void Clear () { queued.Clear(); down.Clear(); }
	}

	/// Log lines go to standard output; errors and exceptions to standard error.
	public static class Debug {
		public static void Log (object message) { Console.WriteLine(message); }
		public static void LogError (object message) { Console.Error.WriteLine(message); }
		public static void LogException (Exception exception) { Console.Error.WriteLine(exception); }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
}
