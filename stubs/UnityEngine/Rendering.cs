// Stands in for the Unity engine: renderers, materials, textures, particles, camera and light (plain objects that keep what is set on them).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static int PropertyToID(string name) { return Animator.StringToHash(name); }
		/// <summary>
		/// Unlike Unity, which returns null for a shader name it cannot find, this stub returns a
		/// new Shader for any name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] m_pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			m_pixels = new Color[width * height];
		}

		/// <summary>
		/// Takes an array of any length; Unity reports an error when its length differs from width
		/// times height.
		/// </summary>
		public void SetPixels(Color[] colors) { m_pixels = (Color[])colors.Clone(); }
		/// <summary>
		/// Does nothing here; in Unity, Apply uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }
	}

	public class Font : Object
	{
	}

	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class Material : Object
	{
		readonly Dictionary<int, object> m_properties = new Dictionary<int, object>();
		readonly HashSet<string> m_keywords = new HashSet<string>();

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			mainTexture = source.mainTexture;
			m_properties = new Dictionary<int, object>(source.m_properties);
			m_keywords = new HashSet<string>(source.m_keywords);
		}

		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { m_properties[nameID] = value; }
		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { m_properties[nameID] = value; }
		public void SetColor(string name, Color value) { m_properties[Shader.PropertyToID(name)] = value; }
		public void SetTextureScale(string name, Vector2 value) { m_properties[Shader.PropertyToID(name + "_ST")] = value; }
		public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<int, object> m_properties = new Dictionary<int, object>();
		public void SetColor(string name, Color value) { m_properties[Shader.PropertyToID(name)] = value; }
		public void SetColor(int nameID, Color value) { m_properties[nameID] = value; }
	}

	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		bool m_instanced;

		public bool enabled { get; set; } = true;

		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
			set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); m_instanced = false; }
		}

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}

		/// <summary>This renderer's own copies of its materials, made on first use.</summary>
		public Material[] materials
		{
			get
			{
				if (!m_instanced)
				{
					for (int i = 0; i < m_materials.Length; i++)
					{
						if (m_materials[i] != null) m_materials[i] = new Material(m_materials[i]);
					}
					m_instanced = true;
				}
				return (Material[])m_materials.Clone();
			}
			set { sharedMaterials = value; m_instanced = true; }
		}

		public Material material
		{
			get
			{
				if (m_materials.Length == 0) m_materials = new[] { new Material((Shader)null) };
				return materials[0];
			}
			set { materials = new[] { value }; }
		}

		/// <summary>
		/// Drops the block: per-renderer property overrides are not kept, unlike Unity, which
		/// applies them when drawing.
		/// </summary>
		public void SetPropertyBlock(MaterialPropertyBlock properties) { }
	}

	public class MeshRenderer : Renderer
	{
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		readonly List<Vector3> m_positions = new List<Vector3>();

		public int positionCount
		{
			get { return m_positions.Count; }
			set
			{
				while (m_positions.Count < value) m_positions.Add(Vector3.zero);
				if (m_positions.Count > value) m_positions.RemoveRange(value, m_positions.Count - value);
			}
		}

		public void SetPosition(int index, Vector3 position)
		{
			// An index past the end grows the list with zero points here; Unity reports an
			// out-of-bounds index instead.
			if (index >= m_positions.Count) positionCount = index + 1;
			m_positions[index] = position;
		}

	}

	public class ParticleSystem : Component
	{
		public float startSize { get; set; } = 1f;
		/// <summary>Nothing is emitted, so a system is done at once.</summary>
		public float duration { get { return 0f; } }
		public void Clear() { }
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		/// <summary>
		/// withChildren is ignored here and in Stop below: child systems are neither started nor
		/// stopped, unlike Unity.
		/// </summary>
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Stop(bool withChildren) { isPlaying = false; }
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
	}

	/// <summary>Keeps its settings; converts between screen, viewport and world points with its position, rotation and projection.</summary>
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.s_scene_objects.ToArray())
				{
					if (go.m_engine_destroyed || go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		/// <summary>
		/// Read-only and taken from the whole Screen here; Unity's aspect can also be set and
		/// otherwise follows the camera's pixel rect.
		/// </summary>
		public float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

		float half_height(float depth)
		{
			return orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = half_height(local.z);
			if (h == 0f) return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(0.5f + local.x / (h * aspect) * 0.5f, 0.5f + local.y / h * 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = half_height(position.z);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			if (orthographic)
			{
				Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
				return new Ray(origin, transform.rotation * Vector3.forward);
			}
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(transform.position, near - transform.position);
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class Collider2D : Behaviour
	{
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 offset { get; set; }
		public Vector2 size { get; set; } = Vector2.one;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; set; }
		public Vector2 point { get; set; }
	}

	/// <summary>No 2D physics runs: casts hit nothing.</summary>
	public static class Physics2D
	{
		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results) { return 0; }
	}
}
