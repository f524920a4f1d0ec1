/*
 * Collects debug lines into line meshes under a shared, initially hidden object. It spreads them
 * over several FDebugLineRendererMeshObject instances so that none reaches cMaxVerts vertices.
 * Circles, points, boxes and terrain-draped quads all reduce to AddLine or AddLineStrip, which
 * place vertices into the first mesh object with room. Vertices can later be moved or recolored by
 * a global index counted across the mesh objects in list order. Update forwards to each mesh
 * object, which rebuilds its mesh only when something changed.
 */
using UnityEngine;
using System.Collections.Generic;

public class FDebugLineRenderer : MonoBehaviour
{
	protected GameObject mGO;
	protected List<FDebugLineRendererMeshObject> mMeshGOs = new List<FDebugLineRendererMeshObject>();

	/// <summary>
	/// Stays below 65,536, the vertex limit of Unity's default 16-bit mesh index format.
	/// </summary>
	private const int cMaxVerts = 64000;

	public static FDebugLineRenderer Create(GameObject parent, string name)
	{
		GameObject go = new GameObject(name, typeof(FDebugLineRenderer));
		go.transform.parent = parent.transform;
		FDebugLineRenderer renderer = go.GetComponent<FDebugLineRenderer>();
		if (renderer != null)
		{
			renderer.mGO = go;
		}

		// One mesh object exists from creation, so drawing, Clear and Update have something to
		// work on.
		renderer.AddMeshObject();
		renderer.Enable(false);

		return renderer;
	}

	public void Destroy()
	{
		for (int i = 0; i < mMeshGOs.Count; ++i)
		{
			mMeshGOs[i].Destroy();
		}

		if (mGO != null)
		{
			GameObject.Destroy(mGO);
			mGO = null;
		}
	}

	protected void AddMeshObject()
	{
		FDebugLineRendererMeshObject meshObject = new FDebugLineRendererMeshObject(mGO);
		mMeshGOs.Add(meshObject);
	}

	protected FDebugLineRendererMeshObject GetOrCreateMeshObject(int newNumVerts)
	{
		for (int i = 0; i < mMeshGOs.Count; ++i)
		{
			int numVerts = mMeshGOs[i].NumVerts;
			// Example: a mesh holding 63,998 vertices cannot take a 2-vertex line, because 64,000
			// is not below the limit, so the next mesh or a new one is used.
			if (numVerts + newNumVerts < cMaxVerts)
			{
				return mMeshGOs[i];
			}
		}

		AddMeshObject();
		return mMeshGOs[mMeshGOs.Count - 1];
	}

	protected FDebugLineRendererMeshObject GetMeshObjectForVertIndex(int vertIndex, out int localVertIndex)
	{
		localVertIndex = -1;

		int vertsSoFar = 0;
		for (int i = 0; i < mMeshGOs.Count; ++i)
		{
			int numVerts = mMeshGOs[i].NumVerts;
			// Example: meshes holding 100 and 50 vertices map global index 120 to the second mesh
			// with local index 20; an index of 150 or more returns null.
			if (vertIndex < vertsSoFar + numVerts)
			{
				localVertIndex = vertIndex - vertsSoFar;
				return mMeshGOs[i];
			}
			vertsSoFar += numVerts;
		}

		return null;
	}

	public void AddLine(Vector3 start, Vector3 end, Color startColor, Color endColor)
	{
		FDebugLineRendererMeshObject meshObject = GetOrCreateMeshObject(2);
		meshObject.AddLine(start, end, startColor, endColor);
	}

	public void AddLineStrip(Vector3[] points, Color color)
	{
		FDebugLineRendererMeshObject meshObject = GetOrCreateMeshObject(points.Length);
		meshObject.AddLineStrip(points, color);
	}

	public void AddCircle(Vector3 center, float radius, int numSegments, Color color, bool clampToTerrain)
	{
		Vector3 start = center;
		start.x += radius;

		if (clampToTerrain)
			start.y = FApp.World.GetTerrainHeight(start);

		// Example: 4 segments give steps of π/2, placing the ends at 90°, 180°, 270° and 360°, so
		// the last segment closes back at the start point. Each segment adds 2 vertices.
		float angleStep = Mathf.PI * 2.0f / (float)numSegments;
		for (int i = 0; i < numSegments; ++i)
		{
			float angle = angleStep * (float)(i + 1);
			Vector3 end = center;
			end.x += Mathf.Cos(angle) * radius;
			end.z += Mathf.Sin(angle) * radius;

			if (clampToTerrain)
				end.y = FApp.World.GetTerrainHeight(end);

			AddLine(start, end, color, color);
			start = end;
		}
	}

	public void AddPoint(Vector3 point, float size, Color color, bool clampToTerrain)
	{
		if (clampToTerrain)
			point.y = FApp.World.GetTerrainHeight(point) + 0.1f;

		float verticalOffset = size * 0.5f;

		// Three axis-aligned lines, each of length size, cross at the point.
		AddLine(point + Vector3.up * verticalOffset, point - Vector3.up * verticalOffset, color, color);
		AddLine(point + Vector3.left * verticalOffset, point - Vector3.left * verticalOffset, color, color);
		AddLine(point + Vector3.forward * verticalOffset, point - Vector3.forward * verticalOffset, color, color);
	}

	public void AddAABB(Bounds bounds, Color color)
	{
		Vector3 min = bounds.min;
		Vector3 max = bounds.max;
		Vector3 vertex0 = new Vector3(min.x, min.y, max.z);
		Vector3 vertex3 = new Vector3(min.x, max.y, min.z);
		Vector3 vertex4 = new Vector3(min.x, max.y, max.z);
		Vector3 vertex5 = new Vector3(max.x, min.y, min.z);
		Vector3 vertex6 = new Vector3(max.x, min.y, max.z);
		Vector3 vertex7 = new Vector3(max.x, max.y, min.z);

		// Draws the bottom face at min.y first, then the four vertical edges, then the top face at
		// max.y, for 12 edges in all.
		AddLine(min, vertex0, color, color);
		AddLine(vertex0, vertex6, color, color);
		AddLine(vertex6, vertex5, color, color);
		AddLine(vertex5, min, color, color);

		AddLine(min, vertex3, color, color);
		AddLine(vertex0, vertex4, color, color);
		AddLine(vertex6, max, color, color);
		AddLine(vertex5, vertex7, color, color);

		AddLine(vertex3, vertex4, color, color);
		AddLine(vertex4, max, color, color);
		AddLine(max, vertex7, color, color);
		AddLine(vertex7, vertex3, color, color);
	}

	public void AddQuadXZ(float startX, float startZ, float endX, float endZ, Color color)
	{
		Vector3[] coords = new Vector3[5];
		coords[0].Set(startX, 0, startZ);
		coords[1].Set(endX, 0, startZ);
		coords[2].Set(endX, 0, endZ);
		coords[3].Set(startX, 0, endZ);

		// Only the four corners are sampled for height, so each edge runs straight between them
		// instead of following the terrain. coords[4] repeats the first corner to close the loop.
		for (int i = 0; i < 4; ++i)
			coords[i].y = FApp.World.GetTerrainHeight(coords[i]) + 0.1f;

		coords[4] = coords[0];
		AddLineStrip(coords, color);
	}

	public void ChangePos(int vertIndex, Vector3 pos)
	{
		int localIndex;
		var meshObject = GetMeshObjectForVertIndex(vertIndex, out localIndex);
		if (meshObject == null) return;

		meshObject.ChangePos(localIndex, pos);
	}

	public void ChangeColorsAtRange(int startVertIndex, int numVerts, Color color)
	{
		int vEnd = startVertIndex + numVerts;
		// Each vertex is looked up separately, so a range that crosses from one mesh object into
		// the next is still handled.
		for (int v = startVertIndex; v < vEnd; ++v)
		{
			int localIndex;
			var meshObject = GetMeshObjectForVertIndex(v, out localIndex);
			if (meshObject == null) continue;

			meshObject.ChangeColorsAtRange(localIndex, 1, color);
		}
	}

	public void Clear()
	{
		for (int i = 0; i < mMeshGOs.Count; ++i)
		{
			mMeshGOs[i].Clear();
		}
	}

	public void Update()
	{
		for (int i = 0; i < mMeshGOs.Count; ++i)
		{
			mMeshGOs[i].Update();
		}
	}

	public void Enable (bool enable)
	{
		if (mGO != null)
			mGO.SetActive(enable);
	}
	public bool IsEnabled()
	{
		if (mGO != null)
			return mGO.activeSelf;
		return false;
	}
}
