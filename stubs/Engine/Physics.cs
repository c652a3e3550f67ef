// Stand-in for the Unity engine's physics, plainly: collider boxes, rigidbodies moved by velocity, ray and sphere queries, trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	/// Only impulses are applied (the files use no other mode).
	public enum ForceMode { Impulse = 1 }
	[Flags] public enum RigidbodyConstraints { FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotation = 112, FreezeAll = 126 }

	public struct LayerMask {
		static string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		public int value;
		public static implicit operator int (LayerMask m) { return m.value; }
		public static implicit operator LayerMask (int v) { return new LayerMask { value = v }; }
		/// The project's layer names; the index is the layer number.
		public static void SetLayerNames (params string[] layerNames) { names = layerNames; }
		public static int NameToLayer (string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }
	}

	public abstract class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;
		internal Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		/// The transform of the body the collider belongs to: its rigidbody's, else its own.
		internal Transform Body { get { Rigidbody r = attachedRigidbody; return r != null ? r.transform : transform; } }
		/// The world box round the collider.
		public abstract Bounds bounds { get; }
		internal bool Usable { get { return enabled && !destroyed && go.live; } }
	}
	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
		/// The world box round the eight transformed corners.
		public override Bounds bounds {
			get {
				Transform t = transform;
				Vector3 half = size * 0.5f;
				Bounds b = new Bounds(t.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++) b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z)));
				return b;
			}
		}
	}
	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
		public override Bounds bounds {
			get { Vector3 s = transform.lossyScale; float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r)); }
		}
	}

	public class Rigidbody : Component {
		public Vector3 velocity;
		public bool isKinematic;
		public float drag;
		public RigidbodyConstraints constraints;
		/// An impulse on a body of unit mass.
		public void AddForce (Vector3 force, ForceMode mode) { if (!isKinematic) velocity += force; }
		/// One fixed step: moves by the velocity, honouring frozen position axes; no gravity.
		internal void Move (float dt) {
			if (isKinematic) return;
			if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
			if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;
			if (drag > 0f) velocity *= Mathf.Clamp01(1f - drag * dt);
			if (velocity.sqrMagnitude > 0f) transform.position += velocity * dt;
		}
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.Body; } }
	}

	public class Collision {
		public Collider collider;
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.Body; } }
	}

	public static class Physics {
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		internal static void Clear () { touching.Clear(); }

		/// One fixed step: rigidbodies move, then overlapping pairs get their messages.
		internal static void Step (float dt) {
			foreach (Rigidbody b in EngineLoop.components.OfType<Rigidbody>()) if (b.go.live) b.Move(dt);
			Collider[] all = EngineLoop.components.OfType<Collider>().Where(c => c.Usable).ToArray();
			Bounds[] boxes = all.Select(c => c.bounds).ToArray();
			Rigidbody[] rbs = all.Select(c => c.attachedRigidbody).ToArray();
			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Length; i++) {
				if (rbs[i] == null) continue;
				for (int j = 0; j < all.Length; j++) {
					// Pairs are found only by overlapping world boxes, and overlapping bodies are
					// never pushed apart. The kinematic flag is not checked, so kinematic bodies
					// also get OnCollision messages. Unity instead resolves contacts and sends
					// collision (not trigger) messages only when a non-kinematic rigidbody takes
					// part.
					if (i == j || (rbs[j] != null && (j < i || rbs[j] == rbs[i]))) continue;
					if (boxes[i].Intersects(boxes[j])) now.Add(all[i].id < all[j].id ? (all[i], all[j]) : (all[j], all[i]));
				}
			}
			(Collider, Collider)[] began = now.Where(p => !touching.Contains(p)).ToArray();
			(Collider, Collider)[] stayed = now.Where(p => touching.Contains(p)).ToArray();
			(Collider, Collider)[] ended = touching.Where(p => !now.Contains(p) && p.Item1.Usable && p.Item2.Usable).ToArray();
			touching = now;
			foreach (var p in began) Pair(p.Item1, p.Item2, "Enter");
			foreach (var p in stayed) Pair(p.Item1, p.Item2, "Stay");
			foreach (var p in ended) Pair(p.Item1, p.Item2, "Exit");
		}
		static void Pair (Collider a, Collider b, string phase) {
			bool trigger = a.isTrigger || b.isTrigger;
			// Touching solid pairs get no OnCollisionStay in this stub, unlike Unity, which sends
			// it every physics step while they touch.
			if (!trigger && phase == "Stay") return;
			Tell(a, b, trigger, phase);
			Tell(b, a, trigger, phase);
		}
		static void Tell (Collider self, Collider other, bool trigger, string phase) {
			if (self.destroyed || other.destroyed) return;
			object arg = trigger ? (object)other : new Collision { collider = other };
			string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
			EngineLoop.SendTo(self.go, message, arg);
			GameObject body = self.Body.go;
			if (body != self.go) EngineLoop.SendTo(body, message, arg);
		}

		static IEnumerable<Collider> Query (int layerMask) {
			return EngineLoop.components.OfType<Collider>().Where(c => c.Usable && (layerMask & (1 << c.go.layer)) != 0);
		}

		/// Ray against a box (slab test); false when the ray starts inside, as the engine does.
		static bool Hit (Vector3 o, Vector3 d, Bounds b, out float dist, out Vector3 normal) {
			dist = 0f; normal = Vector3.zero;
			if (b.Contains(o)) return false;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 mn = b.min, mx = b.max;
			for (int k = 0; k < 3; k++) {
				if (Math.Abs(d[k]) < 1e-12f) { if (o[k] < mn[k] || o[k] > mx[k]) return false; continue; }
				float t1 = (mn[k] - o[k]) / d[k], t2 = (mx[k] - o[k]) / d[k];
				Vector3 n = Vector3.zero; n[k] = -Math.Sign(d[k]);
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > tmin) { tmin = t1; normal = n; }
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			if (tmin < 0f) return false;
			dist = tmin;
			return true;
		}

		/// <summary>
		/// Rays meet each collider's world box, so a sphere is hit on its box. The default mask of
		/// -1 also takes the Ignore Raycast layer, unlike Unity, whose default mask leaves that
		/// layer out.
		/// </summary>
		public static bool Raycast (Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1) {
			hitInfo = default(RaycastHit);
			Vector3 d = direction.normalized;
			bool any = false;
			foreach (Collider c in Query(layerMask)) {
				if (Hit(origin, d, c.bounds, out float t, out Vector3 n) && t <= maxDistance && (!any || t < hitInfo.distance)) {
					any = true;
					hitInfo = new RaycastHit { collider = c, distance = t, point = origin + d * t, normal = n };
				}
			}
			return any;
		}
		public static bool Raycast (Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }

		/// Every collider the swept sphere touches; those it starts in have distance 0 and point zero, as the engine does.
		public static RaycastHit[] SphereCastAll (Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -1) {
			Vector3 d = direction.normalized;
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Query(layerMask)) {
				Bounds b = c.bounds, grown = b;
				grown.extents += Vector3.one * radius;
				if ((b.ClosestPoint(origin) - origin).magnitude <= radius) hits.Add(new RaycastHit { collider = c, normal = -d });
				else if (Hit(origin, d, grown, out float t, out Vector3 n) && t <= maxDistance) hits.Add(new RaycastHit { collider = c, distance = t, point = b.ClosestPoint(origin + d * t), normal = n });
			}
			return hits.ToArray();
		}
		public static Collider[] OverlapSphere (Vector3 position, float radius, int layerMask = -1) {
			// A collider counts when its world box comes within the radius, unlike Unity, which
			// tests the collider's true shape.
			return Query(layerMask).Where(c => (c.bounds.ClosestPoint(position) - position).magnitude <= radius).ToArray();
		}
	}
}
