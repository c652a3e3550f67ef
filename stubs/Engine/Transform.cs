// Stand-in for the Unity engine: transforms and rect transforms (hierarchy and spatial maths, no renderer).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

	public class Transform : Component, IEnumerable {
		internal Transform par;
		internal List<Transform> kids = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return par; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.par != null) t = t.par; return t; } }
		public int childCount { get { return kids.Count; } }
		public Transform GetChild (int index) { return kids[index]; }
		public IEnumerator GetEnumerator () { return kids.ToArray().GetEnumerator(); }

		public Vector3 position {
			get { return par == null ? localPosition : par.TransformPoint(localPosition); }
			set { localPosition = par == null ? value : par.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return par == null ? localRotation : par.rotation * localRotation; }
			set { localRotation = par == null ? value : Quaternion.Inverse(par.rotation) * value; }
		}
		/// <summary>
		/// Scales multiply axis by axis without regard to rotation. A child turned 90° about y
		/// under a parent scaled (2,1,1) gets (2,1,1) here, while Unity, which reads the scale off
		/// the world matrix, gives about (1,1,2).
		/// </summary>
		public Vector3 lossyScale { get { return par == null ? localScale : Vector3.Scale(par.lossyScale, localScale); } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 TransformPoint (Vector3 p) {
			Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
			return par == null ? v : par.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint (Vector3 p) {
			Vector3 v = par == null ? p : par.InverseTransformPoint(p);
			return Vector3.Scale(Inv(localScale), Quaternion.Inverse(localRotation) * (v - localPosition));
		}
		static Vector3 Inv (Vector3 s) { return new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z); }
		public Vector3 TransformDirection (Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection (Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void LookAt (Transform target) { LookAt(target.position, Vector3.up); }
		void LookAt (Vector3 worldPosition, Vector3 worldUp) {
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, worldUp);
		}

		public void SetParent (Transform p) { SetParent(p, true); }
		public void SetParent (Transform p, bool worldPositionStays) {
			if (p == (object)par) return;
			for (Transform t = p; t != null; t = t.par) if (t == (object)this) return;
			Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
			if (par != null) par.kids.Remove(this);
			par = p;
			if (p != null) p.kids.Add(this);
			if (worldPositionStays) {
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = Vector3.Scale(scale, Inv(ps));
			}
			EngineLoop.Refresh(go);
		}
		public Transform Find (string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform found = null;
				foreach (Transform k in t.kids) if (k.go.name == part) { found = k; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public Transform FindChild (string path) { return Find(path); }
		public void SetSiblingIndex (int index) {
			if (par == null) return;
			par.kids.Remove(this);
			par.kids.Insert(Mathf.Clamp(index, 0, par.kids.Count), this);
		}
		public void SetAsLastSibling () { SetSiblingIndex(int.MaxValue); }

		/// Replaces this object's Transform with a RectTransform in place, as adding a UI component does.
		internal void MakeRect () {
			if (this is RectTransform) return;
			RectTransform r = new RectTransform { go = go, par = par, kids = kids, localPosition = localPosition, localRotation = localRotation, localScale = localScale };
			if (par != null) par.kids[par.kids.IndexOf(this)] = r;
			foreach (Transform k in kids) k.par = r;
			go.comps[go.comps.IndexOf(this)] = r;
			go.tr = r;
		}
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		/// Kept in the local position's x and y.
		public Vector2 anchoredPosition {
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		/// Round the centre (the pivot is always the middle here).
		public Rect rect { get { return new Rect(-0.5f * sizeDelta.x, -0.5f * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
	}
}
