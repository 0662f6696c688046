// Stand-in for Unity's engine (part MEDIA: rendering), written from the game's calls. Nothing is drawn; values are kept.
using System;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		Material m_material;

		public Material material { get { return m_material; } set { m_material = value; } }

		// World AABB of the MeshFilter's mesh bounds under this transform; a unit box at the position without a mesh.
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Mesh mesh = filter != null ? filter.sharedMesh : null;
				if (mesh == null)
					return new Bounds(transform.position, new Vector3(1f, 1f, 1f));
				Vector3 c = mesh.bounds.center, e = mesh.bounds.extents;
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
				for (int i = 0; i < 8; i++)
				{
					Vector3 p = transform.TransformPoint(new Vector3(c.x + ((i & 1) != 0 ? e.x : -e.x), c.y + ((i & 2) != 0 ? e.y : -e.y), c.z + ((i & 4) != 0 ? e.z : -e.z)));
					min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
					max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		Mesh m_mesh;
		/// <summary>
		/// Both properties share one field here. Unity's mesh getter gives a per-object copy of a
		/// shared mesh.
		/// </summary>
		public Mesh mesh { get { return m_mesh; } set { m_mesh = value; } }
		public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; } }
	}

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class Material : Object { }

	public class TextMesh : Component
	{
		public string text = string.Empty;
		public Color color = Color.white;
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[2];

		public void SetPosition(int index, Vector3 position)
		{
			if (index >= m_positions.Length)
				Array.Resize(ref m_positions, index + 1);
			m_positions[index] = position;
		}

	}

	public class ParticleSystem : Component
	{
		[NonSerialized] bool m_playing;

		public bool isPlaying { get { return m_playing && gameObject.activeInHierarchy; } }

		public void Play(bool withChildren = true) { Set(true, withChildren); }
		public void Stop(bool withChildren = true) { Set(false, withChildren); }

		void Set(bool playing, bool withChildren)
		{
			m_playing = playing;
			if (withChildren)
				SetChildren(transform, playing);
		}

		static void SetChildren(Transform parent, bool playing)
		{
			for (int i = 0; i < parent.childCount; i++)
			{
				Transform child = parent.GetChild(i);
				ParticleSystem ps = child.GetComponent<ParticleSystem>();
				if (ps != null)
					ps.m_playing = playing;
				SetChildren(child, playing);
			}
		}
	}

	public static class RenderSettings
	{
		public static Color fogColor = new Color(0.5f, 0.5f, 0.5f);
	}

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor
	{
		public static bool visible = true;
		public static CursorLockMode lockState = CursorLockMode.None;
	}
}
