/*
 * Creates the scene's and prefabs' pieces through one set of helpers. It names the layers, makes
 * positioned and tagged objects, adds components with editor-like defaults, and adds colliders,
 * blank clips and sprites, animated models, health bars and UI widgets. Prefabs and Scene import
 * these helpers statically and build everything with them.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using EnergyBarToolkit;

namespace Host {
	/// <summary>
	/// Small builders for the scene and the prefabs: objects, colliders, placeholders, UI widgets.
	/// </summary>
	static class Parts {
		/// <summary>
		/// The array index is the layer number, so "Enemy" is layer 8 and "Player" is 12. The empty
		/// entries leave those numbers unnamed.
		/// </summary>
		public static readonly string[] Layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Enemy", "EnemyDead", "Family", "Terrain", "Player" };

		public static int L (string layer) { return LayerMask.NameToLayer (layer); }

		/// <summary>
		/// The position is local because the parent is set without keeping world values. The object
		/// is deactivated last, so every component added afterwards goes onto an inactive object.
		/// </summary>
		public static GameObject Obj (string name, Transform parent, Vector3 pos, string tag = null, string layer = null, bool active = true) {
			GameObject go = new GameObject (name);
			if (parent != null) go.transform.SetParent (parent, false);
			go.transform.localPosition = pos;
			if (tag != null) go.tag = tag;
			if (layer != null) go.layer = L (layer);
			if (!active) go.SetActive (false);
			return go;
		}

		public static GameObject Obj (string name, Transform parent, float x = 0, float y = 0, float z = 0, string tag = null, string layer = null, bool active = true) {
			return Obj (name, parent, new Vector3 (x, y, z), tag, layer, active);
		}

		/// Adds a component with the values the editor serializes for unset fields (empty arrays and strings).
		public static T Add<T> (GameObject go) where T : Component {
			T c = go.AddComponent<T> ();
			// Engine components are returned untouched. Only the game's own types get the defaults
			// below.
			if ((typeof(T).Namespace ?? "").StartsWith ("UnityEngine")) return c;
			foreach (FieldInfo f in typeof(T).GetFields (BindingFlags.Public | BindingFlags.Instance)) {
				// Readonly fields and fields that already hold a value are left alone. Only public
				// instance fields are filled, so properties and non-public fields stay as they
				// are.
				if (f.IsInitOnly || f.GetValue (c) != null) continue;
				if (f.FieldType.IsArray) f.SetValue (c, Array.CreateInstance (f.FieldType.GetElementType (), 0));
				else if (f.FieldType == typeof(string)) f.SetValue (c, "");
			}
			return c;
		}

		public static BoxCollider Box (GameObject go, float sx, float sy, float sz, bool trigger = false, bool enabled = true) {
			BoxCollider b = go.AddComponent<BoxCollider> ();
			b.size = new Vector3 (sx, sy, sz);
			// The centre is lifted by half the height so the box's bottom sits at the object's
			// origin; a height of 2 gives a centre at y 1. Callers that need another centre
			// overwrite it.
			b.center = new Vector3 (0, sy / 2, 0);
			b.isTrigger = trigger;
			b.enabled = enabled;
			return b;
		}

		/// <summary>
		/// Always a trigger, so these spheres detect overlap and never block movement.
		/// </summary>
		public static SphereCollider Sphere (GameObject go, float radius) {
			SphereCollider s = go.AddComponent<SphereCollider> ();
			s.radius = radius;
			s.isTrigger = true;
			return s;
		}

		/// A blank placeholder sound of one second.
		public static AudioClip Clip (string name) { return AudioClip.Create (name, 44100, 1, 44100, false); }

		public static Sprite Icon (string name) { return new Sprite { name = name }; }

		public static Animator Model (GameObject go, params string[] parameters) {
			// Two materials, matching the skin and tattoo pair that the player's material arrays
			// provide.
			go.AddComponent<MeshRenderer> ().materials = new[] { new Material ("skin"), new Material ("tattoo") };
			Animator a = go.AddComponent<Animator> ();
			// Parameters get only names; their types stay at the default.
			a.parameters = Array.ConvertAll (parameters, p => new AnimatorControllerParameter { name = p });
			return a;
		}

		public static EnergyBar Bar (Transform parent, float y) {
			GameObject go = Obj ("HealthBar", parent, 0, y, 0);
			// Starts green; Snapshot turns this colour into a name in the bar's line.
			go.AddComponent<FilledRendererUGUI> ().spriteBarColor = Color.green;
			return go.AddComponent<EnergyBar> ();
		}

		public static RectTransform Rect (string name, Transform parent, float x = 0, float y = 0, bool active = true) {
			// Every rectangle is put on the UI layer.
			GameObject go = Obj (name, parent, x, y, 0, null, "UI", active);
			return go.AddComponent<RectTransform> ();
		}

		public static Text Txt (string name, Transform parent, string text = "", bool active = true) {
			Text t = Rect (name, parent, 0, 0, active).gameObject.AddComponent<Text> ();
			t.text = text;
			return t;
		}

		public static Button Btn (string name, Transform parent, bool active = true) {
			return Rect (name, parent, 0, 0, active).gameObject.AddComponent<Button> ();
		}

		public static Slider Sld (string name, Transform parent, float max, float value) {
			Slider s = Rect (name, parent).gameObject.AddComponent<Slider> ();
			// The maximum is set first so the value is not clamped against the slider's default
			// maximum of 1.
			s.maxValue = max;
			s.value = value;
			return s;
		}
	}
}
