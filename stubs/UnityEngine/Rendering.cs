// Stand-in for Unity's renderers, meshes, materials, shaders, textures and instanced drawing: plain objects
// that keep what is set on them (nothing is drawn). Shader globals and the instanced draws of the frame are
// kept so they can be read back; texture pixels and mesh vertices are real data.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	/// <summary>
	/// Renderers and mesh filters hand out their own copy of the shared material or mesh on first
	/// access, then make that copy the shared one, so later reads return the same copy until
	/// something else is assigned; a clone drops the copy. Shader globals and the frame's instanced
	/// draws live in static tables. PlayerLoop empties both on reset, and it empties the draws
	/// again as each frame starts.
	/// </summary>
	public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material _instance;

		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }

		/// <summary>The renderer's own copy of its material, made on first access as Unity does.</summary>
		public Material material
		{
			get
			{
				if (_instance == null || sharedMaterial != _instance)
					sharedMaterial = _instance = sharedMaterial != null ? new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" } : new Material((Shader)null);
				return _instance;
			}
			set { sharedMaterial = value; }
		}

		/// <summary>True while enabled, active and inside the view of an enabled camera.</summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy && Camera.AnySees(transform.position, gameObject.layer); } }

		internal override void OnCloned() { _instance = null; }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] _positions = new Vector3[0];

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool useWorldSpace { get; set; } = true;

		public int positionCount
		{
			get { return _positions.Length; }
			set { Array.Resize(ref _positions, Math.Max(0, value)); }
		}

		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetVertexCount(int count) { positionCount = count; }
		public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
		public Vector3 GetPosition(int index) { return _positions[index]; }
		public void SetPositions(Vector3[] positions) { Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length)); }

		internal override void OnCloned() { base.OnCloned(); _positions = (Vector3[])_positions.Clone(); }
	}

	public class MeshFilter : Component
	{
		Mesh _instance;

		public Mesh sharedMesh { get; set; }

		/// <summary>The filter's own copy of its mesh, made on first access as Unity does.</summary>
		public Mesh mesh
		{
			get
			{
				if (_instance == null || sharedMesh != _instance)
				{
					_instance = sharedMesh != null ? (Mesh)sharedMesh.CloneAsset() : new Mesh();
					_instance.name = sharedMesh != null ? sharedMesh.name + " Instance" : "";
					sharedMesh = _instance;
				}
				return _instance;
			}
			set { sharedMesh = value; }
		}

		internal override void OnCloned() { _instance = null; }
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		Vector2[] _uv = new Vector2[0];
		int[] _triangles = new int[0];

		// Unity hands out copies of the arrays; writes go through the setters.
		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = (Vector2[])value.Clone(); } }
		public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = (int[])value.Clone(); } }

		/// <summary>
		/// In Unity this is only a hint to the renderer, and it has no effect here.
		/// </summary>
		public void MarkDynamic() { }

		public void Clear()
		{
			_vertices = new Vector3[0];
			_uv = new Vector2[0];
			_triangles = new int[0];
		}

		/// <summary>Nothing reads a mesh's bounds here.</summary>
		public void RecalculateBounds() { }

		/// <summary>Joins the given meshes into this one, each moved by its matrix, as one sub-mesh.</summary>
		public void CombineMeshes(CombineInstance[] combine)
		{
			var verts = new List<Vector3>();
			var uvs = new List<Vector2>();
			var tris = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null) continue;
				int start = verts.Count;
				verts.AddRange(ci.mesh._vertices.Select(v => ci.transform.MultiplyPoint3x4(v)));
				uvs.AddRange(ci.mesh._uv.Length == ci.mesh._vertices.Length ? ci.mesh._uv : new Vector2[ci.mesh._vertices.Length]);
				tris.AddRange(ci.mesh._triangles.Select(t => t + start));
			}
			_vertices = verts.ToArray();
			_uv = uvs.ToArray();
			_triangles = tris.ToArray();
			RecalculateBounds();
		}

		internal override Object CloneAsset()
		{
			var copy = (Mesh)base.CloneAsset();
			copy._vertices = (Vector3[])_vertices.Clone();
			copy._uv = (Vector2[])_uv.Clone();
			copy._triangles = (int[])_triangles.Clone();
			return copy;
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

		static Shader() { PlayerLoop.ResetHooks.Add(s_globals.Clear); }

		/// <summary>
		/// Here every name gives a shader, made on the first call and returned again on later
		/// calls, whereas Unity returns null for a shader it does not have.
		/// </summary>
		public static Shader Find(string name)
		{
			if (!s_shaders.TryGetValue(name, out Shader shader)) s_shaders[name] = shader = new Shader { name = name };
			return shader;
		}

		public static void SetGlobalFloat(string name, float value) { s_globals[name] = value; }
		public static void SetGlobalColor(string name, Color value) { s_globals[name] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { s_globals[name] = value; }
		public static void SetGlobalTexture(string name, Texture value) { s_globals[name] = value; }

		public static float GetGlobalFloat(string name) { return s_globals.TryGetValue(name, out object v) && v is float f ? f : 0f; }
		public static Vector4 GetGlobalVector(string name) { return s_globals.TryGetValue(name, out object v) ? (v is Vector4 w ? w : v is Color c ? (Vector4)c : default) : default; }
		public static Texture GetGlobalTexture(string name) { return s_globals.TryGetValue(name, out object v) ? v as Texture : null; }
	}

	public class ShaderVariantCollection : Object { }

	public class Material : Object
	{
		readonly Dictionary<string, object> _properties;

		public Material(Shader shader) { this.shader = shader; _properties = new Dictionary<string, object>(); }
		public Material(Material source) { shader = source.shader; name = source.name; _properties = new Dictionary<string, object>(source._properties); }

		public Shader shader { get; set; }
		public Color color { get { return _properties.TryGetValue("_Color", out object v) ? (Color)v : Color.white; } set { _properties["_Color"] = value; } }
		public Texture mainTexture { get { return _properties.TryGetValue("_MainTex", out object v) ? (Texture)v : null; } set { _properties["_MainTex"] = value; } }

		public void SetFloat(string name, float value) { _properties[name] = value; }
		public float GetFloat(string name) { return _properties.TryGetValue(name, out object v) && v is float f ? f : 0f; }
		public void SetTextureOffset(string name, Vector2 offset) { _properties[name + "_ST.offset"] = offset; }

		internal override Object CloneAsset() { return new Material(this); }
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, float[]> _arrays = new Dictionary<string, float[]>();

		public void SetFloatArray(string name, float[] values) { _arrays[name] = (float[])values.Clone(); }
	}

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public sealed class Texture2D : Texture
	{
		Color[] _pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			_pixels = new Color[width * height];
		}

		public Color GetPixel(int x, int y) { return _pixels[Index(x, y)]; }
		public void SetPixel(int x, int y, Color color) { _pixels[Index(x, y)] = color; }
		public Color[] GetPixels() { return (Color[])_pixels.Clone(); }

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != _pixels.Length) throw new ArgumentException("SetPixels: the array's length does not match the texture's size.");
			_pixels = (Color[])colors.Clone();
		}

		/// <summary>Uploads to the graphics card in Unity; here the pixels are read back as they are.</summary>
		public void Apply() { }

		// Coordinates outside the texture wrap round (Unity's default wrap mode, Repeat).
		int Index(int x, int y) { return ((y % height + height) % height) * width + ((x % width + width) % width); }

		internal override Object CloneAsset()
		{
			var copy = (Texture2D)base.CloneAsset();
			copy._pixels = (Color[])_pixels.Clone();
			return copy;
		}
	}

	public sealed class Sprite : Object { }

	public sealed class LODGroup : Component { }

	public sealed class ParticleSystem : Component
	{
		public bool enableEmission { get; set; } = true;
		public bool isEmitting { get; private set; }

		public void Play() { isEmitting = true; }
		public void Stop() { isEmitting = false; }
	}

	public static class Graphics
	{
		/// <summary>The instanced draws asked for in the current frame (cleared as a frame begins).</summary>
		public static readonly List<(Mesh mesh, Material material, int count)> InstancedDraws = new List<(Mesh, Material, int)>();

		static Graphics()
		{
			PlayerLoop.FrameStarts.Add(InstancedDraws.Clear);
			PlayerLoop.ResetHooks.Add(InstancedDraws.Clear);
		}

		public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true)
		{
			if (mesh == null || material == null) throw new ArgumentNullException(mesh == null ? "mesh" : "material");
			if (count < 0 || count > Math.Min(1023, matrices.Length)) throw new ArgumentOutOfRangeException("count", "Count must be in the range of 0 to 1023 and within the matrices.");
			InstancedDraws.Add((mesh, material, count));
		}
	}

	/// <summary>Editor drawing; it runs only in the editor, so here it draws and keeps nothing.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public class Font : Object
	{
		public Material material { get; set; }
	}

	public enum TextAnchor { MiddleCenter = 4 }

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Font font { get; set; }
		public int fontSize { get; set; }
		public TextAnchor anchor { get; set; }
		public Color color { get; set; } = Color.white;
	}
}
