// Stand-in for Unity's Mesh, MeshFilter and TextMesh: plain geometry and text, normals computed. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector2[] m_Uv = new Vector2[0];
		readonly List<int[]> m_Submeshes = new List<int[]>();

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
		/// <summary>
		/// Read-only here, unlike Unity's settable normals; only RecalculateNormals fills them.
		/// </summary>
		public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_Uv.Clone(); } set { m_Uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }

		// All submeshes' triangles.
		public int[] triangles
		{
			// No setter here, unlike Unity's triangles, which can be assigned; SetTriangles is the
			// only way in.
			get { List<int> all = new List<int>(); foreach (int[] t in m_Submeshes) all.AddRange(t); return all.ToArray(); }
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Uv = new Vector2[0]; m_Submeshes.Clear();
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			int[] t = triangles != null ? (int[])triangles.Clone() : new int[0];
			foreach (int i in t)
				if (i < 0 || i >= m_Vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
			while (m_Submeshes.Count <= submesh) m_Submeshes.Add(new int[0]);
			m_Submeshes[submesh] = t;
		}

		// Each vertex gets the normalised sum of its triangles' (area-weighted) face normals; clockwise is the front.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			int[] t = triangles;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
				Vector3 f = Vector3.Cross(b - a, c - a);
				n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}
	}

	public class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
	}

	public class TextMesh : Component
	{
		[SerializeField] string m_Text = "";
		public string text { get { return m_Text; } set { m_Text = value; } }
	}
}
