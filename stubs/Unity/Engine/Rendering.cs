// Stand-in of the Unity engine: cameras, renderers, materials, lights, colliders, physics raycasts, textures, webcam, IMGUI.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
	public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}

namespace UnityEngine
{

	public sealed class Camera : Behaviour
	{
		public static Camera main => GameObject.FindGameObjectsWithTag("MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		float aspect => (float)Screen.width / Screen.height;
		float HalfHeight(float z) => z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = HalfHeight(l.z); if (h == 0) h = 1e-6f;
			return new Vector3((l.x / (h * aspect) * 0.5f + 0.5f) * Screen.width, (l.y / h * 0.5f + 0.5f) * Screen.height, l.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			float h = HalfHeight(s.z);
			var l = new Vector3((s.x / Screen.width * 2 - 1) * h * aspect, (s.y / Screen.height * 2 - 1) * h, s.z);
			return transform.position + transform.rotation * l;
		}
		public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)) - transform.position);
	}

	public class Shader : Object
	{
		/// <summary>
		/// Every name gives a new Shader here, so Find never returns null; in Unity, Find returns
		/// null for a shader that does not exist.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		/// <summary>
		/// The shader argument is ignored here, while Unity builds the material from it.
		/// </summary>
		public Material(Shader shader) { }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
	}

	public class Renderer : Component
	{
		Material mat;
		public bool enabled { get; set; } = true;
		public Material material { get => mat ?? (mat = new Material(null)); set => mat = value; }
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
		public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }
		public bool receiveShadows { get; set; } = true;
		/// <summary>
		/// These bounds are a box centred on the transform and sized by its scale, whatever the
		/// renderer draws; Unity fits the bounds to the rendered mesh.
		/// </summary>
		public Bounds bounds => new Bounds { center = transform.position, extents = transform.lossyScale * 0.5f };
	}

	public class MeshRenderer : Renderer { }
	public class LineRenderer : Renderer
	{
		readonly List<Vector3> points = new List<Vector3>();
		public void SetPosition(int index, Vector3 position) { while (points.Count <= index) points.Add(Vector3.zero); points[index] = position; }
		public void SetVertexCount(int count) { while (points.Count > count) points.RemoveAt(count); while (points.Count < count) points.Add(Vector3.zero); }
		/// <summary>
		/// This stub ignores both widths; Unity sets the line's start and end widths.
		/// </summary>
		public void SetWidth(float start, float end) { }
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; }
	}

	public sealed class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		/// <summary>
		/// Only SphereCollider overrides this, so raycasts here never hit other collider kinds,
		/// which Unity's raycasts do hit.
		/// </summary>
		internal virtual bool Hit(Ray ray, out float distance) { distance = 0; return false; }
	}
	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		internal Vector3 WorldCenter => transform.TransformPoint(center);
		internal float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
		internal override bool Hit(Ray ray, out float distance)
		{
			var c = WorldCenter; float r = WorldRadius;
			var oc = ray.origin - c; float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, d = b * b - q;
			distance = -b - Mathf.Sqrt(Mathf.Max(d, 0)); if (distance < 0) distance = -b + Mathf.Sqrt(Mathf.Max(d, 0));
			return d >= 0 && distance >= 0;
		}
	}
	public sealed class Rigidbody : Component
	{
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider != null ? collider.transform : null;
	}

	public static class Physics
	{
		static readonly List<(SphereCollider a, SphereCollider b)> touching = new List<(SphereCollider, SphereCollider)>();
		// The trigger messages of a physics step: OnTriggerEnter/Exit(other) to both objects when a trigger sphere starts or stops overlapping another (one of the two with a Rigidbody).
		internal static void Step()
		{
			var all = Object.FindObjectsOfType<SphereCollider>().Where(c => c.enabled).ToList();
			touching.RemoveAll(p => !all.Contains(p.a) || !all.Contains(p.b));
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					SphereCollider a = all[i], b = all[j];
					if (!(a.isTrigger || b.isTrigger) || (a.GetComponent<Rigidbody>() == null && b.GetComponent<Rigidbody>() == null)) continue;
					bool now = Vector3.Distance(a.WorldCenter, b.WorldCenter) <= a.WorldRadius + b.WorldRadius;
					bool was = touching.Contains((a, b)) || touching.Contains((b, a));
					if (now == was) continue;
					if (now) touching.Add((a, b)); else touching.RemoveAll(p => p == (a, b) || p == (b, a));
					string msg = now ? "OnTriggerEnter" : "OnTriggerExit";
					Engine.Send(a.gameObject, msg, b);
					Engine.Send(b.gameObject, msg, a);
				}
		}
		public static RaycastHit[] RaycastAll(Ray ray)
		{
			var hits = new List<RaycastHit>();
			foreach (var c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && c.Hit(ray, out var d)) hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) });
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			var all = RaycastAll(ray);
			hitInfo = all.FirstOrDefault();
			return all.Length > 0;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public int anisoLevel { get; set; } = 1;
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;
		public Texture2D(int width, int height) { Reshape(width, height); }
		void Reshape(int w, int h) { base.width = w; base.height = h; pixels = new Color32[Math.Max(0, w * h)]; }
		public Color[] GetPixels() => pixels.Select(p => (Color)p).ToArray();
		public void SetPixels(Color[] colors) { for (int i = 0; i < pixels.Length && i < colors.Length; i++) pixels[i] = colors[i]; }
		public void Apply() { }
		public bool Resize(int w, int h) { Reshape(w, h); return true; }

		// PNG or JPEG decoded by StbImageSharp (top row first) into rows from the bottom, as EncodeToPNG reads them.
		public bool LoadImage(byte[] data)
		{
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { Reshape(8, 8); return false; }
			Reshape(img.Width, img.Height);
			var d = img.Data;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++) { int i = ((height - 1 - y) * width + x) * 4; pixels[y * width + x] = new Color32(d[i], d[i + 1], d[i + 2], d[i + 3]); }
			return true;
		}

		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++) { var p = pixels[y * width + x]; raw.Write(new[] { p.r, p.g, p.b, p.a }, 0, 4); }
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			Chunk(png, "IHDR", Be(width).Concat(Be(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static byte[] Be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
		static void Chunk(Stream s, string type, byte[] data)
		{
			var td = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint crc = 0xFFFFFFFF;
			foreach (var b in td) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
			s.Write(Be(data.Length), 0, 4); s.Write(td, 0, td.Length); s.Write(Be((int)~crc), 0, 4);
		}
	}

	public sealed class WebCamTexture : Texture
	{
		public WebCamTexture(int requestedWidth, int requestedHeight) { width = requestedWidth; height = requestedHeight; }
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
		/// <summary>
		/// This stub opens no camera: every pixel is a fixed mid grey, and Play and Stop only flip
		/// isPlaying, where Unity streams frames from a device.
		/// </summary>
		public Color[] GetPixels() => Enumerable.Repeat(new Color(0.5f, 0.5f, 0.5f), width * height).ToArray();
	}

	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int horizontal => left + right;
	}

	public class GUIStyle { }

	public static class GUI
	{
		public static void SetNextControlName(string name) { }
		/// <summary>
		/// This stub always returns the empty string and TextArea hands its text back unchanged, so
		/// no control takes focus or edits; Unity tracks focus and returns the edited text.
		/// </summary>
		public static string GetNameOfFocusedControl() => "";
		public static string TextArea(Rect position, string text) => text;
	}

	public static class GUILayout
	{
		public static void BeginHorizontal() { }
		public static void EndHorizontal() { }
		public static void BeginVertical() { }
		public static void BeginVertical(GUIStyle style) { }
		public static void EndVertical() { }
	}
}
