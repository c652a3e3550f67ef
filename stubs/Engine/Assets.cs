// Stand-in for the Unity engine's assets and scenes: prefabs the host builds in code, scenes built by registered builders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	public class AsyncOperation : YieldInstruction { }

	public static class Resources {
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		/// A new root object that is a prefab asset: it and its children are not in the scene.
		public static GameObject NewPrefab (string path) {
			GameObject go = new GameObject(path.Split('/').Last()) { asset = true };
			prefabs[path] = go;
			return go;
		}
		public static Object Load (string path) { return prefabs.TryGetValue(path, out GameObject go) && !Object.IsNull(go) ? go : null; }
		/// A component type returns that component of the prefab's root.
		public static Object Load (string path, Type systemTypeInstance) {
			GameObject go = Load(path) as GameObject;
			if (go == null) return null;
			return systemTypeInstance.IsInstanceOfType(go) ? go : go.GetComponent(systemTypeInstance);
		}
		public static T Load<T> (string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static AsyncOperation UnloadUnusedAssets () { return new AsyncOperation(); }
		internal static void Clear () { prefabs.Clear(); }
	}
}

namespace UnityEngine.SceneManagement {

	public struct Scene {
		public string name { get; internal set; }
	}

	public static class SceneManager {
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static string active = "", pending;

		/// Registers a scene builder under a name.
		public static void AddScene (string name, Action build) { builders[name] = build; }
		public static Scene GetActiveScene () { return new Scene { name = active }; }
		/// At the end of the frame, destroys every object not kept by DontDestroyOnLoad and builds the scene.
		public static void LoadScene (string sceneName) {
			if (!builders.ContainsKey(sceneName)) {
				Debug.LogError("LoadScene: no scene is registered as '" + sceneName + "'; nothing changes.");
				return;
			}
			pending = sceneName;
		}
		internal static void LoadPending () {
			if (pending == null) return;
			string name = pending;
			pending = null;
			foreach (GameObject go in EngineLoop.objects) if (go.tr.par == null && !go.keep && !go.asset) EngineLoop.Destroy(go, 0f);
			EngineLoop.FlushDestroys();
			active = name;
			EngineLoop.Build(builders[name]);
		}
		internal static void Clear () { builders.Clear(); active = ""; pending = null; }
	}
}
