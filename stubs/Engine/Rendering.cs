// Stand-in for the Unity engine's seeing, plainly: renderers visible by camera range, cameras, lights, terrain, particles and art assets (no drawing).
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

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
	public class Texture2D : Object {
		public int width, height;
		public Texture2D (int width, int height) { this.width = width; this.height = height; }
		/// A real PNG (8-bit RGBA) of the blank (white) texture.
		public byte[] EncodeToPNG () {
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true)) {
				byte[] row = Enumerable.Repeat((byte)255, 1 + width * 4).ToArray();
				row[0] = 0;
				for (int y = 0; y < height; y++) z.Write(row);
			}
			byte[] header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8; header[9] = 6;
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Chunk (Stream s, string type, byte[] data) {
			byte[] td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint crc = 0xffffffff;
			foreach (byte b in td) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1; }
			byte[] n = new byte[4];
			BinaryPrimitives.WriteInt32BigEndian(n, data.Length); s.Write(n);
			s.Write(td);
			BinaryPrimitives.WriteUInt32BigEndian(n, ~crc); s.Write(n);
		}
	}
}
