// Stand-in for Unity's engine API (UnityEngine): cameras, renderers, sprites, textures, meshes and materials. Draws nothing; prints what would be seen or heard.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine {
	public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3, Nothing = 4 }

	// An orthographic view of orthographicSize half-height, centred on the transform, over the screen.
	public sealed class Camera : Behaviour {
		float? asp;
		public bool orthographic;
		public float orthographicSize = 5;
		public float aspect { get => asp ?? (float)Engine.screenWidth / Engine.screenHeight; set => asp = value; }
		public int cullingMask = -1;
		public RenderTexture targetTexture;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor;

		public static Camera main {
			get {
				foreach (var o in Engine.all) if (o is Camera c && !c.dead && c.enabled && c.go.activeInHierarchy && c.go.tag == "MainCamera") return c;
				return null;
			}
		}
		/// <summary>
		/// Maps the point as an orthographic view at the camera's position, whatever the
		/// orthographic flag and the camera's rotation. Unity projects in perspective when
		/// orthographic is false and applies the rotation. For example, screen x = 0 gives the
		/// camera's x minus orthographicSize times aspect.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			var c = transform.position;
			float h = orthographicSize;
			return new Vector3(c.x + (p.x / Engine.screenWidth * 2 - 1) * h * aspect, c.y + (p.y / Engine.screenHeight * 2 - 1) * h, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) {
			var c = transform.position;
			float h = orthographicSize;
			return new Vector3(((p.x - c.x) / (h * aspect) + 1) / 2 * Engine.screenWidth, ((p.y - c.y) / h + 1) / 2 * Engine.screenHeight, p.z - c.z);
		}
	}

	public class Renderer : Component {
		Material mat;
		public bool enabled = true;
		public int sortingOrder;
		public Bounds localBounds;
		public Material sharedMaterial { get; set; }
		public Material material { get => mat ??= new Material(sharedMaterial); set => sharedMaterial = mat = value; }
		internal virtual Bounds Local => localBounds;
		// The world-space box around the local bounds, through the transform.
		public Bounds bounds {
			get {
				var l = Local;
				Vector3 a = l.min, b = l.max, lo = new Vector3(float.MaxValue, float.MaxValue), hi = -lo;
				foreach (var p in new[] { a, b, new Vector3(a.x, b.y), new Vector3(b.x, a.y) }) {
					var w = transform.TransformPoint(new Vector3(p.x, p.y, l.center.z));
					lo = new Vector3(Mathf.Min(lo.x, w.x), Mathf.Min(lo.y, w.y), w.z);
					hi = new Vector3(Mathf.Max(hi.x, w.x), Mathf.Max(hi.y, w.y), w.z);
				}
				return new Bounds((lo + hi) * .5f, new Vector3(hi.x - lo.x, hi.y - lo.y, l.size.z));
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
		public bool flipX;
		// The sprite's rect in units, placed around its pivot (mirrored about it when flipped).
		internal override Bounds Local {
			get {
				if (sprite is null) return default;
				float u = sprite.pixelsPerUnit, w = sprite.rect.width / u, h = sprite.rect.height / u;
				float cx = w / 2 - sprite.pivot.x / u;
				return new Bounds(new Vector3(flipX ? -cx : cx, h / 2 - sprite.pivot.y / u), new Vector3(w, h));
			}
		}
	}

	public class LineRenderer : Renderer {
		public Vector3[] points = new Vector3[0];
		public void SetVertexCount(int n) => System.Array.Resize(ref points, n);
		public void SetPosition(int i, Vector3 p) => points[i] = p;
	}

	public class MeshFilter : Component {
		public Mesh mesh;
	}

	public class Mesh : Object {
		public Vector3[] vertices;
		public Vector2[] uv;
		public int[] triangles;
		/// <summary>
		/// Does nothing in this stub, unlike Unity, which computes the normals from the triangles.
		/// </summary>
		public void RecalculateNormals() { }
	}

	public class Shader : Object {
		/// <summary>
		/// Gives a shader for any name in this stub, while Unity gives null when no shader of that
		/// name is found.
		/// </summary>
		public static Shader Find(string name) => new Shader { n = name };
	}

	public class Material : Object {
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		public Vector2 mainTextureOffset;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material m) {
			if (m is null) return;
			n = m.n;
			shader = m.shader;
			color = m.color;
			mainTexture = m.mainTexture;
			mainTextureOffset = m.mainTextureOffset;
		}
	}

	public class MaterialPropertyBlock {
		internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public void SetColor(string name, Color c) => colors[name] = c;
	}

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public enum RenderTextureFormat { ARGB32 }
	public class RenderTexture : Texture {
		/// <summary>
		/// Depth and format are ignored in this stub; Unity keeps both on the texture.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
		public bool Create() => true;
		public void Release() { }
	}

	public class Sprite : Object {
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }   // in pixels from the rect's corner
		public float pixelsPerUnit { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) =>
			new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
	}

	public class Font : Object { }

	public static class Graphics {
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submesh, MaterialPropertyBlock properties) { }
	}

	public static class Gizmos {
		public static Color color { get; set; }
		public static void DrawLine(Vector3 a, Vector3 b) { }
	}
}
