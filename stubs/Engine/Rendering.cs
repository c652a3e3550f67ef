// Stand-in for the Unity engine's seeing, plainly: renderers visible by camera range, cameras, lights, terrain, particles and art assets (no drawing).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine {

	public enum LightShadows { None, Hard, Soft }

	public class Renderer : Component {
		static readonly List<Renderer> all = new List<Renderer>();
		internal bool visible;
		public bool enabled = true;
		public Material material;
		public Material[] materials = new Material[0];
		public bool isVisible { get { return visible; } }
		internal override void Attached () { all.Add(this); }
		internal override void Cloned () { base.Cloned(); visible = false; }

		/// Visible while within the main camera's far clip distance; a change sends OnBecameVisible/OnBecameInvisible.
		internal static void UpdateVisibility () {
			all.RemoveAll(r => r.destroyed);
			Camera cam = Camera.main;
			foreach (Renderer r in all.ToArray()) {
				if (r.destroyed) continue;
				if (!r.go.live) { r.visible = false; continue; }
				bool v = r.enabled && cam != null && Vector3.Distance(r.transform.position, cam.transform.position) <= cam.farClipPlane;
				if (v == r.visible) continue;
				r.visible = v;
				EngineLoop.SendTo(r.go, v ? "OnBecameVisible" : "OnBecameInvisible", null);
			}
		}
		internal static void Clear () { all.Clear(); }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class Camera : Behaviour {
		static readonly List<Camera> all = new List<Camera>();
		public float farClipPlane = 1000f, fieldOfView = 60f, aspect = 1f;
		public bool orthographic;
		public float orthographicSize = 5f;
		internal override void Attached () { all.Add(this); }
		/// The enabled camera on an active object tagged MainCamera.
		public static Camera main {
			get { all.RemoveAll(c => c.destroyed); return all.FirstOrDefault(c => c.enabled && c.go.live && c.go.tag == "MainCamera"); }
		}
		/// Orthographic: a top-down map, x and z round the camera into 0..1. Otherwise a plain perspective projection.
		public Vector3 WorldToViewportPoint (Vector3 p) {
			Vector3 c = transform.position;
			if (orthographic) return new Vector3((p.x - c.x) / (2f * orthographicSize * aspect) + 0.5f, (p.z - c.z) / (2f * orthographicSize) + 0.5f, c.y - p.y);
			Vector3 l = transform.InverseTransformDirection(p - c);
			float h = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * Math.Max(Math.Abs(l.z), 1e-5f);
			return new Vector3(0.5f + l.x / (2f * h * aspect), 0.5f + l.y / (2f * h), l.z);
		}
		internal static void Clear () { all.Clear(); }
	}

	public class Light : Behaviour {
		public LightShadows shadows;
	}

	public class Terrain : Behaviour {
		public float heightmapPixelError = 5f, detailObjectDistance = 80f, treeDistance = 5000f;
		public bool castShadows = true;
	}

	public class ParticleSystem : Component {
		bool playing;
		public bool isPlaying { get { return playing; } }
		public void Play () { playing = true; }
		public void Stop () { playing = false; }
	}

	public class Material : Object {
		public Material (string name) { this.name = name; }
	}
	public class Sprite : Object { }
	public class Texture2D : Object {
		internal Color[] pixels;
		public int width, height;
		public Texture2D (int width, int height) { this.width = width; this.height = height; pixels = Enumerable.Repeat(Color.white, width * height).ToArray(); }
		/// A real PNG (8-bit RGBA) of the pixels.
		public byte[] EncodeToPNG () {
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
				for (int y = height - 1; y >= 0; y--) {
					z.WriteByte(0);
					for (int x = 0; x < width; x++) { Color c = pixels[y * width + x]; foreach (float f in new[] { c.r, c.g, c.b, c.a }) z.WriteByte((byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f)); }
				}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(png, "IHDR", Be(width).Concat(Be(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static byte[] Be (int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }
		static void Chunk (Stream s, string type, byte[] data) {
			byte[] td = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint crc = 0xffffffff;
			foreach (byte b in td) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1; }
			s.Write(Be(data.Length)); s.Write(td); s.Write(Be((int)~crc));
		}
	}
}
