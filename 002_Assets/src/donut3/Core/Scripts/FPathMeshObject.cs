/*
 * Builds a flat ribbon mesh that draws a path over the terrain with a dashed texture, and trims it
 * from the front. The constructor resamples the path's waypoints into points about one unit apart,
 * places a left and a right vertex at each point at terrain height, and joins each pair of
 * neighbouring points into a quad. It keeps the vertex and index arrays so RemoveSegment can later
 * drop leading quads by advancing an offset into them. With no world or terrain, or fewer than two
 * points, no GameObject is created and every other method does nothing.
 */
using System.Collections.Generic;
using UnityEngine;



public class FPathMeshObject
{
    /// <summary>
    /// Half-width of the ribbon: vertices sit this far to either side of the centerline and this
    /// far above the terrain.
    /// </summary>
    private const float cWidth = 0.25f;
    /// <summary>
    /// Spacing used to subdivide segments, and the scale applied to distance in the texture V
    /// coordinate.
    /// </summary>
    private const float cVScale = 1f;


    public FPathMeshObject(FPath path, Color color)
    {
        if (FApp.World == null || FApp.World.Terrain == null)
        {
            return;
        }
        FTerrain terrain = FApp.World.Terrain;

        List<Vector3> points = new List<Vector3>();
        for (int index = 0; index < path.Waypoints.Count; index++)
        {
            points.Add(path.Waypoints[index].Waypoint);

            // Inserts evenly spaced points between waypoints so the ribbon can follow terrain
            // height along a segment. For a segment of length 3.5, numSteps is 3 and lerpStep is
            // 0.25, so three points are added 0.875 apart and the next waypoint completes the
            // fourth step.
            if (index < path.Waypoints.Count - 1)
            {
                Vector3 diff = path.Waypoints[index + 1].Waypoint - path.Waypoints[index].Waypoint;
                float length = diff.magnitude;


                int numSteps = (int)(length / cVScale);
                if (numSteps > 0)
                {
                    float lerpStep = 1f / (numSteps + 1);
                    diff.x *= lerpStep;
                    diff.y *= lerpStep;
                    diff.z *= lerpStep;
                    for (int step = 0; step < numSteps; step++)
                    {
                        points.Add(points[points.Count - 1] + diff);
                    }
                }
            }
        }

        if (points.Count < 2)
        {
            return;
        }

        // Two vertices per point and two triangles (six indices) per gap between points; for
        // example, 4 points give 8 vertices and 18 indices.
        int numVertices = points.Count * 2;
        int numIndices = (points.Count - 1) * 2 * 3;


        mVertices = new Vector3[numVertices];
        Vector3[] normals = new Vector3[numVertices];
        Vector2[] uvs = new Vector2[numVertices];
        Color[] colors = new Color[numVertices];

        int vertexIndex = 0;
        float distance = 0;
        for (int index = 0; index < points.Count; index++)
        {
            Vector3 curPoint = points[index];
            // Forward uses the difference across both neighbours at interior points and a
            // one-sided difference at the two ends. It is flattened to XZ before normalizing, and
            // right is its perpendicular in XZ.
            Vector3 fwd;
            if (index == 0)
            {
                fwd = points[index + 1] - curPoint;
            }
            else if (index == points.Count - 1)
            {
                fwd = curPoint - points[index - 1];
            }
            else
            {
                fwd = points[index + 1] - points[index - 1];
            }
            fwd.y = 0;
            fwd.Normalize();
            Vector3 right = new Vector3(fwd.z, 0, -fwd.x);


            // V holds the accumulated distance, so the dashed texture repeats along the path
            // instead of stretching. U is 0 on the left edge and 1 on the right.
            if ((index - 1) >= 0)
            {
                distance += (curPoint - points[index - 1]).magnitude  * cVScale;
            }

            mVertices[vertexIndex] = curPoint - (right * cWidth);
            // Each vertex height is sampled from the terrain at that vertex's own XZ, not at the
            // centerline, so the ribbon follows sideways slopes.
            mVertices[vertexIndex].y = terrain.GetHeight(mVertices[vertexIndex].x, mVertices[vertexIndex].z) + cWidth;
            normals[vertexIndex] = Vector3.up;
            uvs[vertexIndex].Set(0, distance);
            colors[vertexIndex] = color;
            vertexIndex++;

            mVertices[vertexIndex] = curPoint + (right * cWidth);
            mVertices[vertexIndex].y = terrain.GetHeight(mVertices[vertexIndex].x, mVertices[vertexIndex].z) + cWidth;
            normals[vertexIndex] = Vector3.up;
            uvs[vertexIndex].Set(1, distance);
            colors[vertexIndex] = color;
            vertexIndex++;
        }


        int[] indices = new int[numIndices];
        mIndices = indices;
        mStartNumIndices = numIndices;
        mIndexOffset = 0;

        int index2 = 0;
        // Point k owns vertices 2k (left) and 2k+1 (right). Each quad is split into triangles
        // (i1,i4,i2) and (i1,i3,i4); for k=0 these are (0,3,1) and (0,2,3). Every quad therefore
        // starts with i1 then i4, which RemoveSegment reads as the front quad's corners.
        for (int index = 0; index < points.Count - 1; index++)
        {
            int i1 = index * 2;
            int i2 = index * 2 + 1;
            int i3 = index * 2 + 2;
            int i4 = index * 2 + 3;

            indices[index2++] = i1;
            indices[index2++] = i4;
            indices[index2++] = i2;
            indices[index2++] = i1;
            indices[index2++] = i3;
            indices[index2++] = i4;
        }



        mGO = new GameObject("PathMesh", new System.Type[] { typeof(MeshFilter), typeof(MeshRenderer) });
        mGO.transform.parent = FApp.World.gameObject.transform;

        Mesh mesh = new Mesh();
        mesh.vertices = mVertices;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.colors = colors;
        mesh.SetTriangles(indices, 0);

        MeshFilter meshFilter = mGO.GetComponent<MeshFilter>();
        if (meshFilter != null)
            meshFilter.sharedMesh = mesh;

        MeshRenderer meshRenderer = mGO.GetComponent<MeshRenderer>();
        // The material draws the vertex colors set above with the dashed-line texture; the
        // renderer has shadows turned off.
        Material material = new Material(Shader.Find("Unlit Transparent Vertex Colored"));
        material.mainTexture = Resources.Load("Terrain/DashedLine", typeof(Texture)) as Texture;


        if (meshRenderer != null)
        {
            meshRenderer.sharedMaterial = material;
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
        }        
    }
    /// <summary>
    /// Drops leading quads one at a time while pos has passed them, and always keeps the last quad.
    /// For the front quad, c is the midpoint of the diagonal from its left vertex to the next
    /// point's right vertex. right is that diagonal turned a quarter turn in XZ, and halfDist is
    /// the diagonal's XZ length. The quad is dropped when pos lies on the side right points to, or
    /// farther than twice that length from c. mIndexOffset only grows, and the mesh triangles are
    /// rebuilt from the remaining tail of the stored index array.
    /// </summary>
    public void RemoveSegment(Vector3 pos)
    {
        if (mGO == null)
            return;

        MeshFilter meshFilter = mGO.GetComponent<MeshFilter>();
        if (meshFilter == null)
            return;

        Mesh mesh = meshFilter.sharedMesh;
        if (mesh == null)
            return;
        

        bool trim = true;
        bool trimmed = false;
        while (trim)
        {
           trim = false;

           if (mStartNumIndices - mIndexOffset > 6)
            {
                Vector3 p1 = mVertices[mIndices[mIndexOffset]];
                Vector3 p2 = mVertices[mIndices[mIndexOffset + 1]];
                Vector3 c = (p1 + p2) * 0.5f;
                Vector3 right = new Vector3(p1.z - p2.z, 0, p2.x - p1.x);
                float halfDist = right.magnitude;
                right.Normalize();

                Vector3 diff = pos - c;
                diff.y = 0;
                float dot = Vector3.Dot(right, diff);
                if (dot > 0 || diff.magnitude > 2 * halfDist)
                {
                    mIndexOffset += 6;
                    trimmed = true;
                    trim = true;
                }
           }
        }

        if (trimmed)
        {
            int numIndices = mStartNumIndices - mIndexOffset;
            int[] indices = new int[numIndices];
            for (int index = 0; index < numIndices; index++)
            {
                indices[index] = mIndices[mIndexOffset + index];
            }

            mesh.SetTriangles(indices, 0);
        }
    }
    /// <summary>
    /// The mesh was created in code, so it is destroyed explicitly along with the GameObject.
    /// </summary>
    public void Destroy()
    {
        if (mGO != null)
        {
            MeshFilter meshFilter = mGO.GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                if (meshFilter.sharedMesh != null)
                {
                    GameObject.Destroy(meshFilter.sharedMesh);
                    meshFilter.sharedMesh = null;
                }
            }

            GameObject.Destroy(mGO);
            mGO = null;
        }
    }
    public bool GetVisibility()
    {
        if (mGO != null)
        {
            return mGO.activeSelf;
        }

        return false;
    }
    public void SetVisibility(bool visible)
    {
        if (mGO != null)
        {
            mGO.SetActive(visible);
        }
    }

    protected GameObject mGO;
    /// <summary>
    /// Stored at construction so RemoveSegment can read quad corners; trimming does not change it.
    /// </summary>
    private Vector3[] mVertices;
    private int[] mIndices;
    /// <summary>
    /// Index count at construction. Together with mIndexOffset, it gives the live triangle count as
    /// (mStartNumIndices - mIndexOffset) / 6.
    /// </summary>
    private int mStartNumIndices;
    private int mIndexOffset;
}
