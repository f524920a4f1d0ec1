// Stand-in for the Unity engine's Mesh: a holder of the vertex arrays and index lists set on it, with bounds computed from the vertices.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		private Vector3[] mVertices = new Vector3[0];
		private Vector3[] mNormals = new Vector3[0];
		private Vector2[] mUV = new Vector2[0];
		private Vector2[] mUV2 = new Vector2[0];
		private Color[] mColors = new Color[0];
		private List<int[]> mSubMeshIndices = new List<int[]>();
		private List<MeshTopology> mSubMeshTopologies = new List<MeshTopology>();
		private Bounds mBounds;

		public Mesh()
		{
			subMeshCount = 1;
		}

		internal override Object CloneObject()
		{
			Mesh copy = (Mesh)base.CloneObject();
			copy.mSubMeshIndices = new List<int[]>();
			foreach (int[] indices in mSubMeshIndices)
			{
				copy.mSubMeshIndices.Add((int[])indices.Clone());
			}
			copy.mSubMeshTopologies = new List<MeshTopology>(mSubMeshTopologies);
			return copy;
		}

		private static T[] Copy<T>(T[] source)
		{
			return source != null ? (T[])source.Clone() : new T[0];
		}

		public Vector3[] vertices { get { return Copy(mVertices); } set { mVertices = Copy(value); } }
		public Vector3[] normals { get { return Copy(mNormals); } set { mNormals = Copy(value); } }
		public Vector2[] uv { get { return Copy(mUV); } set { mUV = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(mUV2); } set { mUV2 = Copy(value); } }
		public Color[] colors { get { return Copy(mColors); } set { mColors = Copy(value); } }
		public Bounds bounds { get { return mBounds; } set { mBounds = value; } }

		public int subMeshCount
		{
			get { return mSubMeshIndices.Count; }
			set
			{
				while (mSubMeshIndices.Count < value)
				{
					mSubMeshIndices.Add(new int[0]);
					mSubMeshTopologies.Add(MeshTopology.Triangles);
				}
				if (mSubMeshIndices.Count > value)
				{
					mSubMeshIndices.RemoveRange(value, mSubMeshIndices.Count - value);
					mSubMeshTopologies.RemoveRange(value, mSubMeshTopologies.Count - value);
				}
			}
		}

		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				for (int i = 0; i < mSubMeshIndices.Count; i++)
				{
					if (mSubMeshTopologies[i] == MeshTopology.Triangles)
					{
						all.AddRange(mSubMeshIndices[i]);
					}
				}
				return all.ToArray();
			}
			set
			{
				subMeshCount = 1;
				SetTriangles(value, 0);
			}
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			SetIndices(triangles, MeshTopology.Triangles, submesh);
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			// Unlike Unity, which reports a submesh index out of range, this stub grows
			// subMeshCount to fit it.
			if (submesh >= subMeshCount)
			{
				subMeshCount = submesh + 1;
			}
			// Indices are not checked against the vertex count here, whereas Unity rejects
			// out-of-range triangles.
			mSubMeshIndices[submesh] = Copy(indices);
			mSubMeshTopologies[submesh] = topology;
			RecalculateBounds();
		}

		public void Clear()
		{
			mVertices = new Vector3[0];
			mNormals = new Vector3[0];
			mUV = new Vector2[0];
			mUV2 = new Vector2[0];
			mColors = new Color[0];
			for (int i = 0; i < mSubMeshIndices.Count; i++)
			{
				mSubMeshIndices[i] = new int[0];
			}
			mBounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (mVertices.Length == 0)
			{
				mBounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(mVertices[0], Vector3.zero);
			for (int i = 1; i < mVertices.Length; i++)
			{
				b.Encapsulate(mVertices[i]);
			}
			mBounds = b;
		}
	}
}
