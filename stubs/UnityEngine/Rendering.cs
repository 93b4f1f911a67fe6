// Stand-in for Unity's rendering classes (Renderer, MeshRenderer, SkinnedMeshRenderer, Material, Shader, Texture, Texture2D, TextMesh, TextAsset): they hold values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_enabled = true;
		Material[] m_materials;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

		public Material[] sharedMaterials
		{
			get
			{
				if (m_materials == null)
					m_materials = new Material[] { new Material((Shader)null) };
				return m_materials;
			}
			set { m_materials = value; }
		}

		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { sharedMaterials = new Material[] { value }; }
		}

		/// <summary>
		/// Returns the shared array itself, unlike Unity, which gives this renderer its own copies
		/// of the materials.
		/// </summary>
		public Material[] materials
		{
			get { return sharedMaterials; }
			set { sharedMaterials = value; }
		}

		public Material material
		{
			get { return sharedMaterial; }
			set { sharedMaterial = value; }
		}

		/// <summary>
		/// The box comes from corners of a unit cube around the transform, unlike Unity, which uses
		/// the rendered geometry.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				Bounds b = new Bounds(t.position, Vector3.zero);
				Vector3 s = t.lossyScale;
				b.Encapsulate(t.TransformPoint(new Vector3(-0.5f, -0.5f, -0.5f)));
				b.Encapsulate(t.TransformPoint(new Vector3(0.5f, 0.5f, 0.5f)));
				b.Encapsulate(t.TransformPoint(new Vector3(-0.5f, 0.5f, 0.5f)));
				b.Encapsulate(t.TransformPoint(new Vector3(0.5f, -0.5f, -0.5f)));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones { get; set; } = new Transform[0];
		public Mesh sharedMesh { get; set; }
		public SkinQuality quality { get; set; }
	}

	public enum SkinQuality
	{
		Auto = 0,
		Bone1 = 1,
		Bone2 = 2,
		Bone4 = 4
	}

	public class Shader : Object
	{
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

		public Shader shader { get; set; }
		public Vector2 mainTextureOffset { get; set; }

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			if (source == null)
				return;
			shader = source.shader;
			mainTextureOffset = source.mainTextureOffset;
			m_colors = new Dictionary<string, Color>(source.m_colors);
			m_textures = new Dictionary<string, Texture>(source.m_textures);
			m_floats = new Dictionary<string, float>(source.m_floats);
			name = source.name;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Color GetColor(string propertyName)
		{
			Color c;
			return m_colors.TryGetValue(propertyName, out c) ? c : Color.white;
		}

		public void SetColor(string propertyName, Color color) { m_colors[propertyName] = color; }

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return m_textures.TryGetValue(propertyName, out t) ? t : null;
		}

		public void SetTexture(string propertyName, Texture texture) { m_textures[propertyName] = texture; }

		public float GetFloat(string propertyName)
		{
			float f;
			return m_floats.TryGetValue(propertyName, out f) ? f : 0f;
		}

		public void SetFloat(string propertyName, float value) { m_floats[propertyName] = value; }

		internal override Object CloneAsset()
		{
			Material copy = new Material(this);
			copy.name = name + "(Clone)";
			return copy;
		}
	}

	public class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public virtual int width { get { return m_width; } set { m_width = value; } }
		public virtual int height { get { return m_height; } set { m_height = value; } }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			m_width = width;
			m_height = height;
		}

		/// <summary>
		/// Nothing is read from the screen here, so the pixels stay unchanged, unlike Unity.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public void Apply()
		{
		}

		/// <summary>
		/// Always an empty array here, unlike Unity, which returns the texture encoded as PNG.
		/// </summary>
		public byte[] EncodeToPNG()
		{
			return new byte[0];
		}
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public float characterSize { get; set; } = 1f;
		public TextAnchor anchor { get; set; }
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; } = "";
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text); } }
	}
}
