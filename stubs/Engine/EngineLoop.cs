// Stand-in for the Unity engine's player loop: frames, time, messages, life cycle, Invoke, coroutines and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public static class Time {
		internal static double now, unscaled, fixedNow;
		internal static bool inFixed;
		internal static int frames;
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : EngineLoop.FrameTime * timeScale; } }
		public static float unscaledDeltaTime { get { return EngineLoop.FrameTime; } }
		public static float time { get { return (float)EngineLoop.Now; } }
	}

	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal string method;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal double until;
		internal int afterFrame;
		internal Coroutine waitFor;
		internal bool done;
	}

	public static class EngineLoop {
		/// <summary>
		/// Each Step adds a fixed 1/60 second of unscaled time, so deltaTime and unscaledDeltaTime
		/// never change from frame to frame. Unity instead measures how long each frame really
		/// took.
		/// </summary>
		public const float FrameTime = 1f / 60f;
		public static bool QuitRequested;

		internal class Pending { internal MonoBehaviour owner; internal string method; internal double due; internal float rate; }
		internal static readonly List<GameObject> objects = new List<GameObject>();
		/// Every component added to an object (not the transforms), in the order added: messages,
		/// physics and rendering go through it.
		internal static readonly List<Component> components = new List<Component>();
		internal static MonoBehaviour[] Behaviours () { return components.OfType<MonoBehaviour>().ToArray(); }
		internal static readonly List<Pending> invokes = new List<Pending>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<(Object obj, double due)> timedDestroys = new List<(Object, double)>();
		static readonly List<Object> destroys = new List<Object>();
		internal static int suspend;
		internal static double Now { get { return Time.inFixed ? Time.fixedNow : Time.now; } }

		/// Runs one frame.
		public static void Step () {
			Time.frames++;
			Time.unscaled += FrameTime;
			Time.now += FrameTime * Time.timeScale;
			Input.NextFrame();
			foreach (MonoBehaviour b in Behaviours()) {
				if (b.started || !b.enabledCalled || b.destroyed || b.dying) continue;
				b.started = true;
				if (Call(b, "Start") is IEnumerator e) StartRoutine(b, e, "Start");
			}
			// As many fixed steps run as scaled time has moved on, with no cap. Unity limits how
			// many fixed steps one frame may catch up on through Time.maximumDeltaTime.
			while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-9) {
				Time.fixedNow += Time.fixedDeltaTime;
				Time.inFixed = true;
				try {
					Send("FixedUpdate");
					Physics.Step(Time.fixedDeltaTime);
				} finally { Time.inFixed = false; }
			}
			Send("Update");
			RunInvokes();
			RunRoutines();
			Send("LateUpdate");
			Renderer.UpdateVisibility();
			foreach (var d in timedDestroys.Where(d => d.due <= Time.now).ToArray()) { timedDestroys.Remove(d); Destroy(d.obj, 0f); }
			FlushDestroys();
			SceneManagement.SceneManager.LoadPending();
		}

		/// Sends OnApplicationPause(paused) to every active behaviour.
		public static void SendApplicationPause (bool paused) { SendAll("OnApplicationPause", paused); }
		internal static void SendAll (string message, object arg) {
			foreach (MonoBehaviour b in Behaviours()) if (b.enabledCalled && !b.destroyed) Call(b, message, arg);
		}

		/// Destroys every object and clears scenes, prefabs, input and time (tests running several games).
		public static void ResetWorld () {
			foreach (GameObject go in objects.ToArray()) if (go.tr.par == null) Kill(go);
			objects.Clear(); components.Clear(); invokes.Clear(); routines.Clear(); timedDestroys.Clear(); destroys.Clear();
			suspend = 0;
			Time.now = Time.unscaled = Time.fixedNow = 0; Time.frames = 0; Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f; Time.inFixed = false;
			QuitRequested = false;
			Input.Clear(); Physics.Clear(); Resources.Clear(); SceneManagement.SceneManager.Clear(); PlayerPrefs.Forget();
		}

		static void Send (string message) {
			foreach (MonoBehaviour b in Behaviours()) if (b.started && b.enabledCalled && !b.destroyed) Call(b, message);
		}

		#region Messages
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		/// The method a message calls: the nearest by that name with at most one parameter, fewest first.
		static MethodInfo Find (Type type, string name) {
			if (cache.TryGetValue((type, name), out MethodInfo mi)) return mi;
			for (Type t = type; t != null && mi == null; t = t.BaseType)
				mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return cache[(type, name)] = mi;
		}

		/// Calls a message (private or public method found by name); an exception is logged, as the engine does.
		/// A missing value-type argument arrives as its default.
		internal static object Call (Component target, string name, object arg = null) {
			MethodInfo mi = Find(target.GetType(), name);
			if (mi == null) return null;
			try { return mi.Invoke(target, BindingFlags.DoNotWrapExceptions, null, mi.GetParameters().Length == 0 ? null : new[] { arg }, null); }
			catch (Exception e) { Debug.LogException(e); return null; }
		}

		/// Sends a message to every behaviour of an active object, enabled or not (physics and visibility).
		internal static void SendTo (GameObject go, string name, object arg) {
			if (!Object.IsNull(go) && go.live) go.SendMessage(name, arg);
		}
		#endregion

		#region Life cycle
		/// Brings a hierarchy's behaviours in line with its active state: Awake, OnEnable, OnDisable.
		internal static void Refresh (GameObject root) {
			if (suspend > 0 || Object.IsNull(root)) return;
			foreach (Component c in root.comps.ToArray()) Sync(c);
			foreach (Transform k in root.tr.kids.ToArray()) Refresh(k.go);
		}
		internal static void Sync (Component c) {
			if (suspend > 0 || !(c is Behaviour b) || b.destroyed) return;
			GameObject go = b.go;
			if (go.live && !b.awoken) { b.awoken = true; b.EngineAwake(); }
			bool want = go.live && b.enabled;
			if (want && !b.enabledCalled) { b.enabledCalled = true; b.EngineEnable(); }
			else if (!want && b.enabledCalled) { b.enabledCalled = false; b.EngineDisable(); }
			if (!go.live && b is MonoBehaviour m) StopRoutines(r => r.owner == m);
		}

		/// Runs a scene builder with Awake and OnEnable held back until every object has its values.
		internal static void Build (Action build) {
			suspend++;
			try { build(); } finally { suspend--; }
			foreach (GameObject go in objects.ToArray()) if (go.tr.par == null) Refresh(go);
		}

		internal static void Destroy (Object obj, float t) {
			if (Object.IsNull(obj)) return;
			if (t > 0f) { timedDestroys.Add((obj, Time.now + t)); return; }
			obj.dying = true;
			if (obj is GameObject g) foreach (Component c in g.GetComponentsInChildren<Component>(true)) c.dying = true;
			destroys.Add(obj);
		}
		/// Destroys what is queued, and what that destroys in turn.
		internal static void FlushDestroys () {
			while (destroys.Count > 0) {
				Object[] list = destroys.ToArray();
				destroys.Clear();
				foreach (Object o in list) Kill(o);
			}
			objects.RemoveAll(g => g.destroyed);
			components.RemoveAll(c => c.destroyed);
		}
		/// Destroys at once (an object with its children, or one component): OnDisable for all, then OnDestroy for what was awake.
		static void Kill (Object o) {
			if (o.destroyed || o is Transform) return;
			GameObject g = o as GameObject;
			Component[] all = g != null ? g.GetComponentsInChildren<Component>(true) : o is Component one ? new[] { one } : null;
			if (all == null) { o.destroyed = true; return; }
			foreach (Behaviour b in all.OfType<Behaviour>()) if (b.enabledCalled) { b.enabledCalled = false; b.EngineDisable(); }
			foreach (Behaviour b in all.OfType<Behaviour>()) if (b.awoken) b.EngineDestroy();
			if (g != null) {
				if (g.tr.par != null) g.tr.par.kids.Remove(g.tr);
				foreach (Transform t in g.GetComponentsInChildren<Transform>(true)) { t.go.destroyed = true; foreach (Component c in t.go.comps) c.destroyed = true; }
			} else all[0].go.comps.Remove(all[0]);
			foreach (Component c in all) { c.destroyed = true; if (c is MonoBehaviour m) Forget(m); }
		}
		static void Forget (MonoBehaviour m) { invokes.RemoveAll(p => p.owner == (object)m); StopRoutines(r => r.owner == m); }
		#endregion

		#region Invoke and coroutines
		static void RunInvokes () {
			HashSet<Pending> listed = new HashSet<Pending>(invokes);
			for (int guard = 0; guard < 1000; guard++) {
				Pending p = invokes.Where(x => listed.Contains(x) && x.due <= Time.now && !x.owner.destroyed && x.owner.go.live).OrderBy(x => x.due).FirstOrDefault();
				if (p == null) break;
				if (p.rate > 0f) p.due += p.rate; else invokes.Remove(p);
				if (Find(p.owner.GetType(), p.method) == null) { Debug.LogError("Invoke: " + p.owner.GetType().Name + " has no method named " + p.method + "."); invokes.Remove(p); continue; }
				Call(p.owner, p.method);
			}
			invokes.RemoveAll(x => x.owner.destroyed);
		}

		internal static Coroutine StartRoutine (MonoBehaviour owner, IEnumerator e, string method) {
			if (!owner.go.live) { Debug.LogError("StartCoroutine: '" + owner.name + "' is not active, so nothing runs."); return null; }
			Coroutine c = new Coroutine { owner = owner, method = method };
			c.stack.Push(e);
			routines.Add(c);
			Advance(c);
			return c;
		}
		internal static void StopRoutines (Predicate<Coroutine> which) {
			foreach (Coroutine c in routines.Where(x => which(x)).ToArray()) { c.done = true; routines.Remove(c); }
		}
		static void RunRoutines () {
			foreach (Coroutine c in routines.ToArray()) {
				if (c.done || c.owner.destroyed || !c.owner.go.live) continue;
				if (Time.frames <= c.afterFrame || Time.now < c.until - 1e-9) continue;
				if (c.waitFor != null && !c.waitFor.done) continue;
				Advance(c);
			}
		}
		/// Runs the routine to its next yield and records what it waits for.
		static void Advance (Coroutine c) {
			c.waitFor = null; c.until = 0; c.afterFrame = Time.frames;
			while (!c.done) {
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; c.stack.Clear(); }
				if (!more) {
					if (c.stack.Count > 0) c.stack.Pop();
					if (c.stack.Count == 0) { c.done = true; routines.Remove(c); }
					continue;
				}
				object y = top.Current;
				if (y is WaitForSeconds w) c.until = Time.now + w.seconds;
				else if (y is Coroutine other) c.waitFor = other;
				else if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				return;
			}
		}
		#endregion
	}
}
