/*
 * Holds one line mesh as lists of positions, colors and index pairs, kept in memory alongside a
 * child object with a MeshFilter and a MeshRenderer that uses the VertexColorOnly shader. Every
 * edit changes only the lists and sets mDirty. Update then copies the lists into the Mesh with
 * Lines topology once per change. The constructor creates the mesh and the material, and Destroy
 * destroys them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FDebugLineRendererMeshObject
{
	protected List<Vector3> mPoints;
	protected List<Color> mColors;
	protected List<int> mIndices;
	protected bool mDirty;
	protected GameObject mGO;

	public FDebugLineRendererMeshObject(GameObject parent)
	{
		GameObject go = new GameObject("DebugLineMesh", typeof(MeshFilter), typeof(MeshRenderer));
		go.transform.parent = parent.transform;
		mGO = go;

		Mesh mesh = new Mesh();
		MeshFilter mf = go.GetComponent<MeshFilter>();
		if (mf != null)
		{
			mf.sharedMesh = mesh;
		}

		MeshRenderer mr = go.GetComponent<MeshRenderer>();
		Material mat = new Material(Shader.Find("VertexColorOnly"));
		if (mr != null)
		{
			mr.sharedMaterial = mat;
			mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			mr.receiveShadows = false;
		}

		mPoints = new List<Vector3>();
		mColors = new List<Color>();
		mIndices = new List<int>();

		mDirty = false;
	}

	public int NumVerts { get { return mPoints.Count; } }

	public void Destroy()
	{
		if (mGO != null)
		{
			MeshFilter mf = mGO.GetComponent<MeshFilter>();
			if (mf != null && mf.sharedMesh != null)
			{
				GameObject.Destroy(mf.sharedMesh);
				mf.sharedMesh = null;
			}

			MeshRenderer mr = mGO.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
			if (mr != null && mr.sharedMaterial != null)
			{
				GameObject.Destroy(mr.sharedMaterial);
			}

			GameObject.Destroy(mGO);
			mGO = null;
		}
	}

	public void AddLine(Vector3 start, Vector3 end, Color startColor, Color endColor)
	{
		int newVertIndex = mPoints.Count;
		mPoints.Add(start);
		mPoints.Add(end);

		mColors.Add(startColor);
		mColors.Add(endColor);

		// Each line owns its two vertices, so lines added through AddLine share none.
		mIndices.Add(newVertIndex);
		mIndices.Add(newVertIndex + 1);

		mDirty = true;
	}

	public void AddLineStrip(Vector3[] points, Color color)
	{
		if (points.Length < 2) return;

		int newVertIndex = mPoints.Count;
		for (int i = 0; i < points.Length; ++i)
		{
			mPoints.Add(points[i]);
			mColors.Add(color);

			// Consecutive points share vertices. For example, 5 points appended at base 10 give
			// the index pairs (10,11), (11,12), (12,13) and (13,14), which is 4 segments from 5
			// vertices.
			if (i > 0)
			{
				mIndices.Add(newVertIndex);
				mIndices.Add(newVertIndex + 1);
				newVertIndex++;
			}
		}

		mDirty = true;
	}

	public void ChangePos(int vertIndex, Vector3 pos)
	{
		if (vertIndex >= mPoints.Count) return;

		mPoints[vertIndex] = pos;
		mDirty = true;
	}

	public void ChangeColorsAtRange(int startVertIndex, int numVerts, Color color)
	{
		if (startVertIndex >= mColors.Count) return;
		// The end is clamped to the vertex count, so a range that runs past the end recolors only
		// the vertices that exist.
		int maxVert = Mathf.Min(startVertIndex + numVerts, mColors.Count);

		for (int i = startVertIndex; i < maxVert; ++i)
		{
			mColors[i] = color;
		}

		mDirty = true;
	}

	public void Clear()
	{
		mPoints.Clear();
		mColors.Clear();
		mIndices.Clear();

		mDirty = true;
	}

	public void Update()
	{
		if (mDirty == false) return;
		if (mGO == null) return;

		// get the mesh and clear it
		MeshFilter mf = mGO.GetComponent<MeshFilter>();
		if (mf == null) return;
		Mesh m = mf.sharedMesh;
		if (m == null) return;
		// Clearing first drops the old indices, so assigning a shorter vertex array cannot leave
		// indices pointing past its end.
		m.Clear();

		// set all the verts, colors, and indices
		m.vertices = mPoints.ToArray();
		m.colors = mColors.ToArray();
		m.SetIndices(mIndices.ToArray(), MeshTopology.Lines, 0);

		// clear the dirty flag
		mDirty = false;
	}
}
