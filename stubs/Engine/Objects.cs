// Stand-in for the Unity engine's object model (plain, no editor): Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	public class Object {
		internal bool destroyed, dying;
		static int count;
		internal readonly int id = ++count;
		string objName = "";
		public virtual string name { get { return objName; } set { objName = value; } }

		/// A destroyed object counts as null.
		internal static bool IsNull (Object o) { return (object)o == null || o.destroyed; }
		public static bool operator == (Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator != (Object a, Object b) { return !(a == b); }
		public static implicit operator bool (Object o) { return !IsNull(o); }
		public override bool Equals (object o) { return o == null ? IsNull(this) : ReferenceEquals(this, o); }
		public override int GetHashCode () { return base.GetHashCode(); }
		public override string ToString () { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy (Object obj, float t = 0f) { EngineLoop.Destroy(obj, t); }
		public static void DontDestroyOnLoad (Object target) {
			GameObject go = target is Component c ? c.gameObject : target as GameObject;
			if (!IsNull(go)) go.transform.root.gameObject.keep = true;
		}
		public static T Instantiate<T> (T original) where T : Object { return (T)Cloner.Clone(original, null); }
		public static T Instantiate<T> (T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, (position, rotation)); }

		public static T FindObjectOfType<T> () where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType (Type type) { return Found(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T> () where T : Object { return Found(typeof(T)).Cast<T>().ToArray(); }
		static IEnumerable<Object> Found (Type type) {
			foreach (GameObject go in EngineLoop.objects.ToArray()) {
				if (!go.live) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.comps) if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
			}
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> comps = new List<Component>();
		internal Transform tr;
		internal bool self = true, asset, keep;
		public string tag = "Untagged";
		public int layer;

		public GameObject (string name) {
			this.name = name;
			tr = new Transform();
			tr.go = this;
			comps.Add(tr);
			EngineLoop.objects.Add(this);
		}
		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return self; } }
		public bool activeInHierarchy { get { return self && (tr.par == null || tr.par.go.activeInHierarchy); } }
		internal bool inScene { get { return !destroyed && !tr.root.go.asset; } }
		/// In the scene and active: receives messages, physics and rendering.
		internal bool live { get { return activeInHierarchy && inScene; } }
		public void SetActive (bool value) {
			if (self == value) return;
			self = value;
			EngineLoop.Refresh(this);
		}
		public bool CompareTag (string t) { return tag == t; }

		public T GetComponent<T> () { foreach (Component c in comps) if (c is T t) return t; return default(T); }
		public Component GetComponent (Type type) { foreach (Component c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
		public T[] GetComponents<T> () { return comps.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T> (bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T> (bool includeInactive = false) {
			List<T> list = new List<T>();
			Collect(tr, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T> (Transform t, bool inactive, List<T> list) {
			if (!inactive && !t.go.activeInHierarchy) return;
			list.AddRange(t.go.comps.OfType<T>());
			foreach (Transform c in t.kids) Collect(c, inactive, list);
		}
		/// <summary>
		/// Inactive objects are searched too. Unity's GetComponentInParent without arguments skips
		/// components on inactive objects.
		/// </summary>
		public T GetComponentInParent<T> () {
			for (Transform t = tr; t != null; t = t.par) { T c = t.go.GetComponent<T>(); if (c != null) return c; }
			return default(T);
		}
		public T AddComponent<T> () where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent (Type type) {
			if (typeof(RectTransform).IsAssignableFrom(type) || (type.Namespace ?? "").StartsWith("UnityEngine.UI")) tr.MakeRect();
			if (typeof(Transform).IsAssignableFrom(type)) return tr;
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			EngineLoop.Refresh(this);
			return c;
		}
		internal void Attach (Component c) { c.go = this; comps.Add(c); EngineLoop.components.Add(c); }

		/// <summary>
		/// When no component has the method, nothing happens here. Unity's SendMessage requires a
		/// receiver by default and logs an error in that case.
		/// </summary>
		public void SendMessage (string methodName, object value = null) {
			foreach (Component c in comps.ToArray()) if (c is MonoBehaviour m && !m.destroyed) EngineLoop.Call(m, methodName, value);
		}
		public static GameObject Find (string name) { return EngineLoop.objects.FirstOrDefault(go => go.live && go.name == name); }
	}

	public class Component : Object {
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go == null ? null : go.tr; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public bool CompareTag (string t) { return go.CompareTag(t); }
		public T GetComponent<T> () { return go.GetComponent<T>(); }
		public T[] GetComponents<T> () { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T> (bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T> (bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T> () { return go.GetComponentInParent<T>(); }
		/// Resets what a clone must not share with its original (the Object and Component fields are not copied).
		internal virtual void Cloned () { }
	}

	public class Behaviour : Component {
		bool on = true;
		internal bool awoken, enabledCalled, started;
		public bool enabled {
			get { return on; }
			set { if (on == value) return; on = value; EngineLoop.Sync(this); }
		}
		internal virtual void EngineAwake () { }
		internal virtual void EngineEnable () { }
		internal virtual void EngineDisable () { }
		internal virtual void EngineDestroy () { }
		internal override void Cloned () { base.Cloned(); awoken = enabledCalled = started = false; }
	}

	public class MonoBehaviour : Behaviour {
		public static void print (object message) { Debug.Log(message); }
		internal override void EngineAwake () { EngineLoop.Call(this, "Awake"); }
		internal override void EngineEnable () { EngineLoop.Call(this, "OnEnable"); }
		internal override void EngineDisable () { EngineLoop.Call(this, "OnDisable"); }
		internal override void EngineDestroy () { EngineLoop.Call(this, "OnDestroy"); }

		public void Invoke (string methodName, float time) { Schedule(methodName, time, -1f); }
		public void InvokeRepeating (string methodName, float time, float repeatRate) { Schedule(methodName, time, repeatRate); }
		void Schedule (string methodName, float time, float rate) { EngineLoop.invokes.Add(new EngineLoop.Pending { owner = this, method = methodName, due = EngineLoop.Now + time, rate = rate }); }
		public void CancelInvoke () { EngineLoop.invokes.RemoveAll(p => p.owner == (object)this); }
		public void CancelInvoke (string methodName) { EngineLoop.invokes.RemoveAll(p => p.owner == (object)this && p.method == methodName); }
		public bool IsInvoking (string methodName) { return EngineLoop.invokes.Any(p => p.owner == (object)this && p.method == methodName); }

		public Coroutine StartCoroutine (IEnumerator routine) { return EngineLoop.StartRoutine(this, routine, null); }
		public Coroutine StartCoroutine (string methodName, object value = null) {
			IEnumerator e = EngineLoop.Call(this, methodName, value) as IEnumerator;
			return e == null ? null : EngineLoop.StartRoutine(this, e, methodName);
		}
		public void StopCoroutine (string methodName) { EngineLoop.StopRoutines(c => c.owner == this && c.method == methodName); }
	}

	/// Instantiate: deep-clones a hierarchy, copies fields the way the engine serializes them and remaps
	/// references into the cloned hierarchy.
	static class Cloner {
		const System.Reflection.BindingFlags Fields = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
			System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;

		/// Without a place, the clone keeps the original's world position and rotation.
		internal static Object Clone (Object original, (Vector3 position, Quaternion rotation)? place) {
			if (Object.IsNull(original)) throw new ArgumentException("Instantiate was handed null.");
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<(Component, Component)> pairs = new List<(Component, Component)>();
			EngineLoop.suspend++;
			GameObject root;
			try {
				root = Copy(src.tr, null, map, pairs);
				root.name = src.name + "(Clone)";
				root.tr.localPosition = place?.position ?? src.tr.position;
				root.tr.localRotation = place?.rotation ?? src.tr.rotation;
				foreach ((Component from, Component to) in pairs) CopyFields(from, to, map);
				foreach ((Component from, Component to) in pairs) to.Cloned();
			} finally { EngineLoop.suspend--; }
			EngineLoop.Refresh(root);
			return map[original];
		}

		static GameObject Copy (Transform t, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs) {
			GameObject o = t.go, c = new GameObject(o.name);
			c.self = o.self; c.tag = o.tag; c.layer = o.layer;
			if (t is RectTransform r) { c.tr.MakeRect(); ((RectTransform)c.tr).sizeDelta = r.sizeDelta; }
			if (parent != null) { c.tr.par = parent; parent.kids.Add(c.tr); }
			c.tr.localPosition = t.localPosition; c.tr.localRotation = t.localRotation; c.tr.localScale = t.localScale;
			map[o] = c; map[t] = c.tr;
			foreach (Component oc in o.comps) {
				if (oc is Transform || oc.destroyed) continue;
				Component cc = (Component)Activator.CreateInstance(oc.GetType(), true);
				c.Attach(cc);
				map[oc] = cc;
				pairs.Add((oc, cc));
			}
			foreach (Transform k in t.kids) Copy(k, c.tr, map, pairs);
			return c;
		}

		/// Engine types copy every field; other types copy what the engine serializes (public or
		/// [SerializeField], not delegates), deep-copying arrays, lists and [Serializable] classes.
		static void CopyFields (object from, object to, Dictionary<Object, Object> map, int depth = 0) {
			for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType) {
				bool engine = (t.Namespace ?? "").StartsWith("UnityEngine");
				foreach (System.Reflection.FieldInfo f in t.GetFields(Fields)) {
					if (f.IsInitOnly || f.IsLiteral) continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) { f.SetValue(to, null); continue; }
					if (engine) {
						if (t == typeof(Component) || t == typeof(Object)) continue;
						object v = f.GetValue(from);
						f.SetValue(to, v is Object o && map.TryGetValue(o, out Object m) ? m : v);
						continue;
					}
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))) continue;
					if (!Serializable(f.FieldType)) continue;
					f.SetValue(to, Value(f.GetValue(from), map, depth));
				}
			}
		}
		static bool Serializable (Type t) {
			// Every struct passes this check. Unity's serializer skips a custom struct that lacks
			// [Serializable].
			if (t.IsPrimitive || t.IsEnum || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}
		static object Value (object v, Dictionary<Object, Object> map, int depth) {
			// A null value stays null here, even in a field of a [Serializable] class. Unity's
			// serializer fills such a field with a new instance.
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (v is Array a) {
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Value(a.GetValue(i), map, depth), i);
				return n;
			}
			if (v is IList l && t.IsGenericType) {
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object e in l) n.Add(Value(e, map, depth));
				return n;
			}
			// Past this depth a nested class becomes null. Unity's serializer stops only at its
			// depth limit of ten levels.
			if (depth > 7) return null;
			if (t.IsValueType) return v;
			object copy = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, copy, map, depth + 1);
			return copy;
		}
	}
}
