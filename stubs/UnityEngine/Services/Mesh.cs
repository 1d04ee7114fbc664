// Stand-in for Unity's Mesh, MeshFilter, Renderer and MeshRenderer (UnityEngine), for running the game outside Unity: values kept, nothing drawn.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] v = new Vector3[0], n = new Vector3[0];
		Vector2[] u = new Vector2[0];
		Vector4[] tg = new Vector4[0];
		int[] tris = new int[0];

		// Arrays are copied in and out, as Unity's are.
		public Vector3[] vertices { get { return (Vector3[])v.Clone(); } set { v = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])n.Clone(); } set { n = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])u.Clone(); } set { u = (Vector2[])value.Clone(); } }
		public Vector4[] tangents { get { return (Vector4[])tg.Clone(); } set { tg = (Vector4[])value.Clone(); } }
		public int[] triangles { get { return (int[])tris.Clone(); } set { tris = (int[])value.Clone(); RecalculateBounds(); } }
		public int vertexCount { get { return v.Length; } }
		public Bounds bounds { get; set; }

		public void RecalculateBounds()
		{
			if (v.Length == 0) { bounds = new Bounds(); return; }
			Bounds b = new Bounds(v[0], Vector3.zero);
			foreach (Vector3 p in v) b.Encapsulate(p);
			bounds = b;
		}

		// Each vertex gets the normalized sum of the (area-weighted) normals of its triangles.
		public void RecalculateNormals()
		{
			Vector3[] sum = new Vector3[v.Length];
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 f = Vector3.Cross(v[tris[i + 1]] - v[tris[i]], v[tris[i + 2]] - v[tris[i]]);
				sum[tris[i]] += f; sum[tris[i + 1]] += f; sum[tris[i + 2]] += f;
			}
			for (int i = 0; i < sum.Length; i++) sum[i] = sum[i].normalized;
			n = sum;
		}

		public void Clear()
		{
			v = new Vector3[0]; n = new Vector3[0]; u = new Vector2[0]; tg = new Vector4[0]; tris = new int[0];
			bounds = new Bounds();
		}

		// Reorders data for the GPU in Unity; the mesh is the same.
		public void Optimize() { }
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Renderer : Component
	{
		Material[] mats = new Material[0];
		bool own;
		public bool enabled { get; set; } = true;

		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; own = false; }
		}
		public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = (Material[])value.Clone(); own = false; } }

		// The first read gives this renderer its own copies of the shared materials, as Unity does.
		public Material material
		{
			get
			{
				if (!own) { mats = Array.ConvertAll(mats, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }); own = true; }
				return mats.Length > 0 ? mats[0] : null;
			}
			set { sharedMaterial = value; own = true; }
		}
	}

	public sealed class MeshRenderer : Renderer { }
}
