// Stand-in for the engine's renderers and mesh filter: they keep their materials, meshes and settings; bounds come from the mesh and transform; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		// Copies this renderer made for `material`/`materials`; those are handed out as they are.
		List<Material> m_Instances = new List<Material>();
		MaterialPropertyBlock m_Block;

		public bool enabled { get; set; } = true;
		public int lightmapIndex { get; set; } = -1;
		public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				Material[] m = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
				m[0] = value;
				m_Materials = m;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// The first get gives this renderer its own copy of the shared material, which it keeps from then on.
		public Material material
		{
			get { return Instance(0); }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++) Instance(i);
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		Material Instance(int index)
		{
			if (index >= m_Materials.Length) return null;
			Material m = m_Materials[index];
			if (m == null || m_Instances.Contains(m)) return m;
			Material copy = new Material(m) { name = m.name + " (Instance)" };
			m_Materials = (Material[])m_Materials.Clone();
			m_Materials[index] = copy;
			m_Instances.Add(copy);
			return copy;
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null)
			{
				m_Block = null;
				return;
			}
			m_Block = new MaterialPropertyBlock();
			m_Block.m_Values = new Dictionary<int, object>(properties.m_Values);
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.m_Values = m_Block == null ? new Dictionary<int, object>() : new Dictionary<int, object>(m_Block.m_Values);
		}

		// World-space box around what is drawn.
		public Bounds bounds { get { return WorldBounds(); } }

		// Without a mesh: an empty box at the transform's position.
		internal virtual Bounds WorldBounds()
		{
			Mesh mesh = BoundsMesh();
			if (mesh == null) return new Bounds(transform.position, Vector3.zero);
			return TransformBounds(mesh.bounds, transform.localToWorldMatrix);
		}

		internal virtual Mesh BoundsMesh() { return null; }

		static Bounds TransformBounds(Bounds b, Matrix4x4 m)
		{
			Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents;
			var ext = new Vector3(
				Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
				Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
				Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
			return new Bounds(c, ext * 2f);
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Mesh BoundsMesh()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter == null ? null : filter.sharedMesh;
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		internal override Mesh BoundsMesh() { return sharedMesh; }
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		bool m_Owned;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; m_Owned = false; }
		}

		// The first get gives this filter its own copy of the shared mesh (or a new empty one), kept from then on.
		public Mesh mesh
		{
			get
			{
				if (m_Mesh != null && m_Owned) return m_Mesh;
				Mesh copy = m_Mesh == null ? new Mesh() : Instantiate(m_Mesh);
				if (m_Mesh != null) copy.name = m_Mesh.name + " Instance";
				m_Mesh = copy;
				m_Owned = true;
				return copy;
			}
			set { m_Mesh = value; m_Owned = true; }
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		float m_StartWidth = 1f, m_EndWidth = 1f;

		public bool useWorldSpace { get; set; } = true;

		public void SetVertexCount(int count)
		{
			System.Array.Resize(ref m_Positions, Mathf.Max(0, count));
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			m_Positions[index] = position;
		}

		public void SetWidth(float start, float end)
		{
			m_StartWidth = start;
			m_EndWidth = end;
		}

		// Box round the points in world space, widened by the larger width.
		internal override Bounds WorldBounds()
		{
			if (m_Positions.Length == 0) return base.WorldBounds();
			Matrix4x4 toWorld = useWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
			var b = new Bounds(toWorld.MultiplyPoint3x4(m_Positions[0]), Vector3.zero);
			foreach (Vector3 p in m_Positions) b.Encapsulate(toWorld.MultiplyPoint3x4(p));
			b.Expand(Mathf.Max(m_StartWidth, m_EndWidth));
			return b;
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public bool autodestruct { get; set; }
	}

	public sealed class LightmapData
	{
		public Texture2D lightmapFar { get; set; }
	}

	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];

		static LightmapSettings()
		{
			Engine.Resetting += () => lightmaps = new LightmapData[0];
		}
	}
}
