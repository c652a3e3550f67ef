// Stand-in for the Unity engine's seeing, plainly: renderers visible by camera range, cameras, lights, terrain, particles and art assets (no drawing).
using System;
using System.Linq;

namespace UnityEngine {

	public enum LightShadows { None, Hard, Soft }

	public class Renderer : Component {
		internal bool visible;
		Material[] mats = new Material[0];
		public bool enabled = true;
		/// The first of the materials.
		public Material material {
			get { return mats.Length > 0 ? mats[0] : null; }
			set { Material[] m = mats.Length > 0 ? materials : new Material[1]; m[0] = value; mats = m; }
		}
		/// A copy each way, as the engine does, so clones never share one array.
		public Material[] materials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); } }
		public bool isVisible { get { return visible; } }
		internal override void Cloned () { base.Cloned(); visible = false; }

		/// Visible while within the main camera's far clip distance; a change sends OnBecameVisible/OnBecameInvisible.
		internal static void UpdateVisibility () {
			Camera cam = Camera.main;
			foreach (Renderer r in EngineLoop.components.OfType<Renderer>().ToArray()) {
				if (r.destroyed) continue;
				if (!r.go.live) { r.visible = false; continue; }
				bool v = r.enabled && cam != null && Vector3.Distance(r.transform.position, cam.transform.position) <= cam.farClipPlane;
				if (v == r.visible) continue;
				r.visible = v;
				EngineLoop.SendTo(r.go, v ? "OnBecameVisible" : "OnBecameInvisible", null);
			}
		}
	}
	public class MeshRenderer : Renderer { }

	public class Camera : Behaviour {
		const float FieldOfView = 60f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		/// The enabled camera on an active object tagged MainCamera.
		public static Camera main {
			get { return EngineLoop.components.OfType<Camera>().FirstOrDefault(c => c.enabled && c.go.live && c.go.tag == "MainCamera"); }
		}
		/// Orthographic: a top-down map, x and z round the camera into 0..1. Otherwise a plain perspective projection.
		/// Both on a square view.
		public Vector3 WorldToViewportPoint (Vector3 p) {
			Vector3 c = transform.position;
			if (orthographic) return new Vector3((p.x - c.x) / (2f * orthographicSize) + 0.5f, (p.z - c.z) / (2f * orthographicSize) + 0.5f, c.y - p.y);
			Vector3 l = transform.InverseTransformDirection(p - c);
			float h = (float)Math.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad) * Math.Max(Math.Abs(l.z), 1e-5f);
			return new Vector3(0.5f + l.x / (2f * h), 0.5f + l.y / (2f * h), l.z);
		}
	}

	public class Light : Behaviour {
		public LightShadows shadows;
	}

	public class Terrain : Behaviour {
		public float heightmapPixelError = 5f, detailObjectDistance = 80f, treeDistance = 5000f;
		public bool castShadows = true;
	}

	public class ParticleSystem : Component { }

	public class Material : Object {
		public Material (string name) { this.name = name; }
	}
	public class Sprite : Object { }
}
