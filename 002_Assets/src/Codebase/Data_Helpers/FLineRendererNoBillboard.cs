/*
 * Builds a flat ribbon mesh from a list of points, laid out against a fixed up vector rather than
 * turned toward the camera, and draws it through a MeshFilter and MeshRenderer that Start adds if
 * missing. Points arrive in one of two ways. Callers can set them directly with SetSegmentCount,
 * SetSegment or SetPath. When EmitDistance is positive, UpdateSegments instead drops new points
 * behind the moving object each frame and trims old ones by Lifetime and MaxLength. Both ways only
 * edit mSegments and set mMeshDirty, and Update then calls UpdateMesh, which rebuilds the mesh
 * only while that flag is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FLineRendererNoBillboard : MonoBehaviour
{
	public Material Material;
	
	public AnimationCurve WidthScaleOverTime = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);
	public float Width = 1.0f;
	
	public Gradient ColorOverTime;
	public Gradient ColorOverLength;
	
	/// <summary>
	/// At or below FUtil.Epsilon, as the default -1 is, there is no fading and no removal by age.
	/// Above it, the manual SetSegmentCount and SetSegment calls are ignored.
	/// </summary>
	public float Lifetime = -1.0f;
	
	/// <summary>
	/// Spacing between emitted points. A positive value switches the component to emitting points
	/// as the object moves, and it also blocks the manual setters.
	/// </summary>
	public float EmitDistance = -1.0f;
	/// <summary>
	/// When positive, caps the trail at ceil(MaxLength / EmitDistance) + 2 points and fixes the
	/// texture step to that count, so it is read together with EmitDistance.
	/// </summary>
	public float MaxLength = -1.0f;

	public float TextureScrollSpeed;
	public float TextureScale = 1.0f;

	/// <summary>
	/// Crossed with the travel direction to get each vertex pair's side offset. A path running
	/// parallel to this vector gives a zero offset there.
	/// </summary>
	public Vector3 UpVector = Vector3.up;

	public enum SimulationSpaceTypes
	{
		World,
		Local,
	}	
	/// <summary>
	/// Local keeps points as the transform's localPosition and writes them to the mesh unchanged.
	/// World keeps world positions and converts each vertex back into object space with
	/// InverseTransformPoint.
	/// </summary>
	public SimulationSpaceTypes SimulationSpace;
	
	protected List<FLineRendererSegment> mSegments;
	protected Mesh mMesh;
	/// <summary>
	/// Game time at Start; texture scrolling is measured from it.
	/// </summary>
	protected float mStartTime = 0.0f;
	/// <summary>
	/// Counts points removed from the front of the trail, so surviving points keep their texture
	/// rows instead of shifting when the tail is trimmed.
	/// </summary>
	protected int mOldestSegmentOffset = 0;
	/// <summary>
	/// Set by any change to the points; UpdateMesh does no work while it is false.
	/// </summary>
	protected bool mMeshDirty = false;
	
	public void SetSegmentCount(int count)
	{
		if (EmitDistance > FUtil.Epsilon || Lifetime > FUtil.Epsilon) { return; } // these cases currently only support dynamically-added segments
		// An unchanged size leaves the dirty flag alone, since there is nothing to rebuild.
		if (mSegments != null && mSegments.Count == count) { return; }

		if (mSegments == null)
		{
			mSegments = new List<FLineRendererSegment>(count);
			for (int i = 0; i < count; ++i)
			{
				mSegments.Add(new FLineRendererSegment());
			}
		}
		else if (count > mSegments.Count)
		{
			int dif = count - mSegments.Count;
			for (int i = 0; i < dif; ++i)
			{
				mSegments.Add(new FLineRendererSegment());
			}
		}
		else if (count < mSegments.Count)
		{
			int dif = mSegments.Count - count;
			// Shrinking keeps the first count points and drops the rest.
			mSegments.RemoveRange(count, dif);
		}
		
		mMeshDirty = true;
	}
	
	/// <summary>
	/// Point 0 is startPosition, followed by one point per waypoint from nextWaypointIndex on, all
	/// flattened to height y. Example: with five waypoints and index 3, there are 5 - 3 + 1 = 3
	/// points: the start, waypoint 3 and waypoint 4.
	/// </summary>
	public void SetPath(Vector3 startPosition, FPath path, int nextWaypointIndex, float y)
	{
		if (path == null) { return; }
		if (nextWaypointIndex < 0 || nextWaypointIndex >= path.Waypoints.Count) { return; }

		int totalSegCount = path.Waypoints.Count - nextWaypointIndex + 1; // +1 bc first one is the unit's current pos

		if (totalSegCount <= 0) { return; }

		// In emission or lifetime mode SetSegmentCount and SetSegment both return early, so this
		// method changes nothing then.
		SetSegmentCount(totalSegCount);
		
		Vector3 segmentPos = startPosition;
		segmentPos.y = y;
		SetSegment(0, segmentPos);
				
		int segmentIndex = 1;
		for (int i = nextWaypointIndex; i < path.Waypoints.Count; ++i)
		{
			segmentPos = path.Waypoints[i].Waypoint;
			segmentPos.y = y;
			SetSegment(segmentIndex, segmentPos);
			++segmentIndex;
		}
	}

	public void SetSegment(int index, Vector3 pos)
	{
		if (EmitDistance > FUtil.Epsilon || Lifetime > FUtil.Epsilon) { return; } // these cases currently only support dynamically-added segments
		if (index < 0 || index >= mSegments.Count) { return; }

		mSegments[index].Position = pos;
		mMeshDirty = true;
	}

	/// <summary>
	/// Ensures a MeshFilter and MeshRenderer exist, gives the renderer the material with shadows
	/// off, and creates the mesh this component owns. Update does nothing until mMesh exists, so an
	/// early return here leaves the trail undrawn.
	/// </summary>
	void Start()
	{
		MeshFilter mf = gameObject.GetComponent<MeshFilter>();
		if (mf == null) 
		{ 
			mf = gameObject.AddComponent<MeshFilter>();
			if (mf == null) { return; }
		}
		
		MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
		if (mr == null) 
		{
			mr = gameObject.AddComponent<MeshRenderer>();
			if (mr == null) { return; }
		}
		
		mr.sharedMaterial = Material;
		mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		mr.receiveShadows = false;
		
		mMesh = new Mesh();
		mf.sharedMesh = mMesh;
		
		mStartTime = GetCurrentTime();
		
		if (EmitDistance > FUtil.Epsilon)
		{
			EmitInitialSegments();
		}
	}
	
	/// <summary>
	/// Resets the trail to two points at the object's current position. The first is a fixed point
	/// stamped with the current time. The last is the editing point that UpdateSegments moves with
	/// the object each frame. Its StartTime of -1 keeps it out of the age fade in UpdateMesh, which
	/// only blends points whose StartTime is at least 0.
	/// </summary>
	protected void EmitInitialSegments()
	{
		if (mSegments == null)
		{
			mSegments = new List<FLineRendererSegment>();
		}
		mSegments.Clear();
		
		FLineRendererSegment seg = new FLineRendererSegment();
		if (SimulationSpace == SimulationSpaceTypes.Local)
		{
			seg.Position = gameObject.transform.localPosition;
		}
		else
		{
			seg.Position = gameObject.transform.position;
		}
		seg.StartTime = GetCurrentTime();
		mSegments.Add(seg);

		FLineRendererSegment editSeg = new FLineRendererSegment();
		if (SimulationSpace == SimulationSpaceTypes.Local)
		{
			editSeg.Position = gameObject.transform.localPosition;
		}
		else
		{
			editSeg.Position = gameObject.transform.position;
		}
		editSeg.StartTime = -1.0f;
		mSegments.Add(editSeg);
		
		// Resetting the offset starts the texture from row zero again.
		mOldestSegmentOffset = 0;
		mMeshDirty = true;
	}
	
	/// <summary>
	/// Emission, lifetime and scrolling all change the mesh over time, so the flag is forced on
	/// every frame for them. A still manual line only rebuilds after an edit.
	/// </summary>
	void Update()
	{
		if (mMesh == null) { return; }
		
		if (EmitDistance > FUtil.Epsilon)
		{
			UpdateSegments();
			mMeshDirty = true;
		}
		
		if (Lifetime > FUtil.Epsilon || TextureScrollSpeed > FUtil.Epsilon)
		{
			mMeshDirty = true;
		}
		
		UpdateMesh();
	}
	
	/// <summary>
	/// Each point becomes two vertices, one on each side of the line, and each pair of neighbouring
	/// points becomes a quad of two triangles. Example: 4 points give 8 vertices and (4 - 1) × 2 ×
	/// 3 = 18 triangle indices.
	/// </summary>
	public void UpdateMesh()
	{
    	if (mMesh == null) { return; }
		if (!mMeshDirty) { return; }
		
		// With fewer than two points there is no direction to build from, so the mesh is emptied
		// instead.
		if (mSegments == null || mSegments.Count < 2)
		{
			mMesh.Clear();
			mMeshDirty = false;
			return;
		}
		
		int numSegments = mSegments.Count;
		int numVerts = numSegments * 2;
		int numTriIndicies = (numSegments - 1) * 2 * 3;
		
		Vector3[] vertices = new Vector3[numVerts];
		Color[] colors = new Color[numVerts];
		Vector2[] uvs = new Vector2[numVerts];
		Vector2[] uv1s = new Vector2[numVerts];
		int[] triangles = new int[numTriIndicies];
		
		float time = GetCurrentTime() - mStartTime;
		
		float texOffset = TextureScrollSpeed * time;

		float texDelta = 0.0f;
		// With a length cap, the texture step comes from the largest point count the cap allows,
		// so texture density stays fixed while the trail grows. Otherwise the texture spans the
		// current points once. Example: MaxLength 10 and EmitDistance 3 give ceil(3.33) + 2 = 6
		// points, so each step is TextureScale / 6.
		if (MaxLength > FUtil.Epsilon)
		{
			int srcSegCount = Mathf.CeilToInt(MaxLength / EmitDistance) + 2;
			texDelta = TextureScale / srcSegCount;
		}
		else
		{
			texDelta = TextureScale / (numSegments - 1);
		}
		
		// Starting V at the removed-point count keeps each remaining point on the texture row it
		// had before trimming.
		float texYStart = texOffset + (mOldestSegmentOffset * texDelta);
		
		int vertexOutputIndex = 0;
		for (int i = 0; i < numSegments; ++i)
		{
			Vector3 travelDir = Vector3.zero;
			Vector3 offsetDir;
			// End points take their direction from their single neighbouring edge.
			if (i == 0)
			{
				travelDir = mSegments[i + 1].Position - mSegments[i].Position;
				travelDir.Normalize();
				offsetDir = Vector3.Cross(travelDir, UpVector).normalized;
			}
			else if (i == numSegments - 1)
			{
				travelDir = mSegments[i].Position - mSegments[i - 1].Position;
				travelDir.Normalize();
				offsetDir = Vector3.Cross(travelDir, UpVector).normalized;
			}
			else
			{
			
				Vector3 dirNext = mSegments[i + 1].Position - mSegments[i].Position;
				dirNext.Normalize();
				
				Vector3 dirPrev = mSegments[i].Position - mSegments[i - 1].Position;
				dirPrev.Normalize();
				
				// An inner point uses the sum of its incoming and outgoing directions, so its
				// offset bisects the bend.
				travelDir = dirNext + dirPrev;
				travelDir.Normalize();
				
				offsetDir = Vector3.Cross(travelDir, UpVector).normalized;
				
				// Dividing by the cosine between the outgoing edge and the bisector keeps the
				// ribbon's width constant through a bend. The 0.1 floor limits this stretch to ten
				// times at sharp turns. Example: a 90° turn gives a cosine of about 0.707 and a
				// scale of about 1.41.
				float scale = Vector3.Dot(dirNext, travelDir);
				if (scale < 0.1f)
				{
					scale = 0.1f;
				}
				offsetDir *= 1.0f / scale;
			}
			
			float blendTime = 0.0f;
			// The point's age as a fraction of Lifetime, clamped to 0..1. It stays 0 when there is
			// no lifetime and for the editing point, whose StartTime is -1.
			if (Lifetime > FUtil.Epsilon && mSegments[i].StartTime >= 0.0f)
			{
				blendTime = Mathf.Clamp((GetCurrentTime() - mSegments[i].StartTime) / Lifetime, 0.0f, 1.0f);
			}

			// Runs from 0 at the first point to 1 at the last and is used to sample
			// ColorOverLength.
			float lengthBlendTime = (float)i / (float)(numSegments - 1);
			
			float texY = texYStart + i * texDelta;
			
			float widthScale = WidthScaleOverTime.Evaluate(blendTime);
			float width = Width * widthScale;
			
			Color timeColor = Color.white;
			if (ColorOverTime != null)
			{
				timeColor = ColorOverTime.Evaluate(blendTime);
			}
			
			Color lengthColor = Color.white;
			if (ColorOverLength != null)
			{
				lengthColor = ColorOverLength.Evaluate(lengthBlendTime);
			}
			
			// The two gradient samples multiply, and an unset gradient counts as white, which
			// leaves the other unchanged.
			Color color = timeColor * lengthColor;
			
			Vector3 vertexOffset = offsetDir * (width * 0.5f);
			
			if (SimulationSpace == SimulationSpaceTypes.Local)
			{
				vertices[vertexOutputIndex] = mSegments[i].Position + vertexOffset;
			}
			else
			{
				vertices[vertexOutputIndex] = gameObject.transform.InverseTransformPoint(mSegments[i].Position + vertexOffset);
			}
			colors[vertexOutputIndex] = color;
			uvs[vertexOutputIndex].Set(0.0f, texY);
			// uv2 holds the vertex's signed distance from the centre line (-width/2 on this side,
			// +width/2 on the other) together with the full width.
			uv1s[vertexOutputIndex].Set(-0.5f * width, width);
			++vertexOutputIndex;
			
			if (SimulationSpace == SimulationSpaceTypes.Local)
			{
				vertices[vertexOutputIndex] = mSegments[i].Position - vertexOffset;
			}
			else
			{
				vertices[vertexOutputIndex] = gameObject.transform.InverseTransformPoint(mSegments[i].Position - vertexOffset);
			}
			colors[vertexOutputIndex] = color;
			uvs[vertexOutputIndex].Set(1.0f, texY);
			uv1s[vertexOutputIndex].Set(0.5f * width, width);
			++vertexOutputIndex;
		}
		
		int triangleIndex = 0;
		// Vertices 2i and 2i+1 are the two sides of point i. Each quad joins them to the next pair
		// with two triangles.
		for (int i = 0; i < numSegments - 1; ++i)
		{
			int startIndex = i * 2;
			triangles[triangleIndex++] = startIndex;
			triangles[triangleIndex++] = startIndex + 2;
			triangles[triangleIndex++] = startIndex + 3;
			triangles[triangleIndex++] = startIndex;
			triangles[triangleIndex++] = startIndex + 3;
			triangles[triangleIndex++] = startIndex + 1;
		}
		
		mMesh.Clear();
		mMesh.vertices = vertices;
		mMesh.colors = colors;
		mMesh.uv = uvs;
		mMesh.uv2 = uv1s;
		mMesh.SetTriangles(triangles, 0);
		
		mMeshDirty = false;
	}

	// this emits one segment at the object's position (simulation-space relative)
	protected void UpdateSegments()
	{
		// Runs every frame in emission mode. It drops points older than Lifetime, moves the
		// editing point to the object, fills the gap behind the last fixed point with evenly
		// spaced points, then trims the front to MaxLength.
		if (mSegments == null)
		{
			EmitInitialSegments();
			if (mSegments == null) { return; }
		}
		
		if (mSegments.Count < 2) { return; }
		
		if (Lifetime > FUtil.Epsilon)
		{
			// Starting at Count - 3 also spares the newest fixed point at Count - 2, which the
			// spacing step below measures from. Walking backwards keeps the remaining indices
			// valid while items are removed.
			for (int i = mSegments.Count - 3; i >= 0; --i) // we leave the last segment alone, because it's the editing one
			{
				float elapsedTime = GetCurrentTime() - mSegments[i].StartTime;
				if (elapsedTime > Lifetime)
				{
					mSegments.RemoveAt(i);
					// Each removal shifts the texture start so surviving points keep their UV
					// rows.
					++mOldestSegmentOffset;
					mMeshDirty = true;
				}
			}
		}
		
		Vector3 currentPosition = Vector3.zero;
		if (SimulationSpace == SimulationSpaceTypes.Local)
		{
			currentPosition = gameObject.transform.localPosition;
		}
		else
		{
			currentPosition = gameObject.transform.position;
		}
		mSegments[mSegments.Count - 1].Position = currentPosition; // editing segment, tracks with object
		
		Vector3 prevPosition = mSegments[mSegments.Count - 2].Position;
		Vector3 travelVec = currentPosition - prevPosition;
		float travelDist = travelVec.magnitude;
		travelVec.Normalize();
		
		// Example: with EmitDistance 2 and 5 units moved since the last fixed point, 2 points are
		// added at 2 and 4 units along. The leftover 1 unit waits for further movement.
		int numNewSegments = Mathf.FloorToInt(travelDist / EmitDistance);
		if (numNewSegments <= 0) { return; } // not far enough to warrant new segments
		
		float prevEmitTime = mSegments[mSegments.Count - 2].StartTime;
		float timeSinceEmit = GetCurrentTime() - prevEmitTime;

		for (int i = 1; i <= numNewSegments; ++i)
		{
			FLineRendererSegment seg = new FLineRendererSegment();
			seg.Position = prevPosition + travelVec * (i * EmitDistance);
			// Emit times are spread evenly between the last fixed point's time and now, so ages
			// fade smoothly even when several points appear in one frame.
			seg.StartTime = prevEmitTime + timeSinceEmit * ((float)i / numNewSegments);
			// Inserting just before the last index keeps the editing point at the end.
			mSegments.Insert(mSegments.Count - 1, seg);
			mMeshDirty = true;
		}
		
		if (MaxLength > FUtil.Epsilon)
		{
			int maxSegs = Mathf.CeilToInt(MaxLength / EmitDistance) + 2; // extra bc curves and such
			int numToDelete = mSegments.Count - maxSegs;
			// Removes the oldest points starting from index 0. A zero or negative count removes
			// nothing.
			for (int i = numToDelete - 1; i >= 0; --i)
			{
				mSegments.RemoveAt(i);
				++mOldestSegmentOffset;
				mMeshDirty = true;
			}
		}
	}
	
	/// <summary>
	/// The mesh was created in Start and is owned here, so it is destroyed along with the
	/// component.
	/// </summary>
	public void	OnDestroy()
	{
		if (mMesh != null)
		{
			UnityEngine.Object.Destroy(mMesh);
			mMesh = null;
		}
	}
	
	/// <summary>
	/// Judges the trail by the newest fixed point at Count - 2. Once that point is older than
	/// Lifetime, every earlier point is older too.
	/// </summary>
	public bool IsDone()
	{
		if (mSegments == null) { return true; } // no trail at all
		if (mSegments.Count < 2) { return true; } // trail too short to matter
		
		float elapsedTime = GetCurrentTime() - mSegments[mSegments.Count - 2].StartTime;
		if (elapsedTime > Lifetime)
		{
			return true;
		}
		
		return false;
	}
	
	protected float GetCurrentTime()
	{
		if (FApp.World != null)
		{
			return FApp.World.GameTime;
		}
		
		return 0.0f;
	}
	
	/// <summary>
	/// Sets both gradients to one constant colour and alpha at keys 0 and 1, creating them first if
	/// unset. This does not set mMeshDirty, so the colours show at the next rebuild.
	/// </summary>
	public void SetSimpleColor(Color color)
	{
		GradientColorKey[] colorKeys = new GradientColorKey[]{new GradientColorKey(color, 0), new GradientColorKey(color, 1)};
		GradientAlphaKey[] alphaKeys = new GradientAlphaKey[]{new GradientAlphaKey(color.a, 0), new GradientAlphaKey(color.a, 1)};
		
		if (ColorOverTime == null)
		{
			ColorOverTime = new Gradient();
		}
		if (ColorOverLength == null)
		{
			ColorOverLength = new Gradient();
		}
		
		ColorOverTime.SetKeys(colorKeys, alphaKeys);
		ColorOverLength.SetKeys(colorKeys, alphaKeys);
	}
}
